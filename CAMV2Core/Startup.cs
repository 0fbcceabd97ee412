/*
 * Configures the OWIN pipeline: SignalR at its default route, plus four Map branches, each served
 * by one terminal middleware.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.Owin;
using Owin;

namespace CAMV2.Core
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            // Sets the SignalR message buffer size to 500 messages.
            GlobalHost.Configuration.DefaultMessageBufferSize = 500;

            app.MapSignalR();

            app.Map("/lifetime",
                subApp => subApp.Use<ApiMiddleware>()
            );
            app.Map("/GetMonthList",
                subApp => subApp.Use<ApiMonthList>()
            );
            app.Map("/GetYearList",
               subApp => subApp.Use<ApiYearList>()
            );
            app.Map("/GetHourList",
               subApp => subApp.Use<ApiHourList>()
            );
        }
    }
}
