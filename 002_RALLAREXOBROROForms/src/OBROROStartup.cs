/*
 * Registers Shiny services at startup, turning on console and debug logging and sending geofence
 * events to GeofenceDelegate.
 */
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Forms.ShinyDelegates;
using Microsoft.Extensions.DependencyInjection;
using Shiny;

namespace RALLAREX.OBRORO.Forms
{
    public class OBROROStartup : ShinyStartup
    {
        public override void ConfigureServices(IServiceCollection services)
        {
            Shiny.Logging.Log.UseConsole(true, true);
            Shiny.Logging.Log.UseDebug(true, true);

            // Geofence callbacks from Shiny go to GeofenceDelegate, so region enter and exit
            // handling lives there.
            services.UseGeofencing<GeofenceDelegate>(false);
        }
    }
}
