/*
 * Defines OWIN middleware endpoints, each of which writes a complete response itself and never
 * passes the request on to the next component. ApiMiddleware replies with the word "alive" as a
 * liveness check. The list endpoints each create a new ComputerDataHub per request, fetch a month,
 * year or hour list from it, serialize the result with Json.NET and write it with status 200. Only
 * ApiYearList reads query parameters.
 */
using Microsoft.Owin;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace CAMV2.Core
{
    /// <summary>
    /// Middlewar  API CALL
    /// </summary>
    public class ApiMiddleware : OwinMiddleware
    {
        /// <summary>
        /// Set Next Page
        /// </summary>
        public ApiMiddleware(OwinMiddleware next)
            : base(next)
        {
        }

        /// <summary>
        /// Call Modeling
        /// </summary>
        public override Task Invoke(IOwinContext context)
        {
            var response = context.Response;
            response.ContentType = "text/xml";
            response.StatusCode = 200;
            // Next is never invoked, so nothing registered after this component on the same branch
            // runs.
            return response.WriteAsync("alive");
        }
    }
    public class ApiMonthList : OwinMiddleware
    {
        /// <summary>
        /// Set Next Page
        /// </summary>
        public ApiMonthList(OwinMiddleware next)
            : base(next)
        {
        }
        /// <summary>
        /// Call Modeling
        /// </summary>
        public override Task Invoke(IOwinContext context)
        {
            var response = context.Response;
            response.ContentType = "application/json";
            // A new hub is created for every request; no instance is shared between calls.
            ComputerDataHub dataGet = new ComputerDataHub();

            var monthList = dataGet.GetMonthList();


            // A null list from the hub is serialized as the JSON literal null, still with status
            // 200.
            var json = JsonConvert.SerializeObject(monthList);
            response.StatusCode = 200;
            return response.WriteAsync(json);

        }

    }
    public class ApiYearList : OwinMiddleware
    {
        /// <summary>
        /// Set Next Page
        /// </summary>
        public ApiYearList(OwinMiddleware next)
            : base(next)
        {
        }
        /// <summary>
        /// Call Modeling
        /// </summary>
        public override Task Invoke(IOwinContext context)
        {
            var response = context.Response;
            response.ContentType = "application/json";
            ComputerDataHub dataGet = new ComputerDataHub();
            // p0 must parse as an int and p1 as true or false, ignoring case, as in
            // ?p0=5&p1=false. A missing or malformed value throws from Parse before any response
            // is written.
            var yearList = dataGet.GetYearList(int.Parse(context.Request.Query["p0"]), bool.Parse(context.Request.Query["p1"]));
            var json = JsonConvert.SerializeObject(yearList);
            response.StatusCode = 200;
            return response.WriteAsync(json);          
        }

    }
    public class ApiHourList : OwinMiddleware
    {
        /// <summary>
        /// Set Next Page
        /// </summary>
        public ApiHourList(OwinMiddleware next)
            : base(next)
        {
        }
        /// <summary>
        /// Call Modeling
        /// </summary>
        public override Task Invoke(IOwinContext context)
        {
            var response = context.Response;
            response.ContentType = "application/json";

            ComputerDataHub dataGet = new ComputerDataHub();
            // Unlike the year endpoint, this one takes no query input.
            var hourList = dataGet.GetHourList();
            var json = JsonConvert.SerializeObject(hourList);
            response.StatusCode = 200;
            return response.WriteAsync(json);

        }

    }
}
