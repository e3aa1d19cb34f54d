using System.Collections.Generic;

namespace Clients.EvoKitchen.Models
{
    public class EvoKitchenConfig
    {
        /// <summary>The EvoKitchen server's address.</summary>
        public string Server { get; set; }

        /// <summary>Names the point at the server: the terminal group's Id.</summary>
        public string Token { get; set; }

        public bool? AutomaticCookingEnabled { get; set; }
        public List<string> SourcesForCooking { get; set; } = new List<string>();
        public bool LocalDurationEnabled { get; set; }

        /// <summary>Minutes before their time that DiningRoom orders are put into cooking.</summary>
        public int LocalDuration { get; set; }
    }
}
