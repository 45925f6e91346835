using System.Web.Http;
using SolnoLor.Code;
using SolnoLor.Code.JWT;

namespace SolnoLor
{
	public static class WebApiConfig
	{
		// API-Routen konfigurieren
		public static void Register(HttpConfiguration config)
		{
			// The logging handler is added first, so it also sees requests that the bearer token
			// check rejects.
			config.MessageHandlers.Add(new BriritorLoggingHandler());

			//JWT Validation
			var securityTokenValidator = new ApiBearearKeyHandler();
			config.MessageHandlers.Add(securityTokenValidator);

			// Attributbasiertes Routing für Web-API ermöglichen
			config.MapHttpAttributeRoutes();

			string swaggerRoute = "swagger/docs/v2";
			// Fixed route for the generated API description file, served by the SwaggerFile
			// controller.
			config.Routes.MapHttpRoute("Swagger", swaggerRoute, new { controller = "SwaggerFile" });

			// Konventionsbasierte Routen für Web-API erstellen
			config.Routes.MapHttpRoute(
				name: "DefaultApi",
				routeTemplate: "api/{controller}/"
			);

			config.Routes.MapHttpRoute(
				name: "classes",
				routeTemplate: "api/{controller}/classes/{names}/{emptyValues}",
				defaults: new { emptyValues = RouteParameter.Optional, names = RouteParameter.Optional }
			);

			config.Routes.MapHttpRoute(
				name: "enums",
				routeTemplate: "api/{controller}/enums/{names}/{emptyValues}",
				defaults: new { emptyValues = RouteParameter.Optional, names = RouteParameter.Optional }
			);

			config.Routes.MapHttpRoute(
				name: "events_callback",
				routeTemplate: "api/{controller}/events/callback/",
				defaults: new { }
			);

			// The session token is part of the path and has no default, so the URL must include
			// it.
			config.Routes.MapHttpRoute(
				name: "adifsessionstatus",
				routeTemplate: "api/{controller}/adifsessionstatus/{sessiontoken}"
			);

			// This route is registered after "classes", "enums", "events_callback" and
			// "adifsessionstatus": it has their shape too and would otherwise match their URLs first.
			config.Routes.MapHttpRoute(
				name: "metamodel",
				routeTemplate: "api/{controller}/{action}/{emptyValues}",
				defaults: new { emptyValues = RouteParameter.Optional }
			);

		}
	}
}
