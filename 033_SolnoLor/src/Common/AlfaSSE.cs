using System;
using System.Web;

namespace SolnoLor.Common
{
	public class AlfaSSE : IHttpHandler 
	{
		public void ProcessRequest(HttpContext context)
		{
			HttpResponse response = context.Response;
			DateTime sessionStarted = DateTime.Now;

			response.ContentType = "text/event-stream";

			// This loop runs until it has been open for 10 minutes
			while (sessionStarted.AddMinutes(10) > DateTime.Now)
			{
				try
				{
					// SSE begins each message with data: and ends it with two new line characters
					
					// Dummy Values
					response.Write(string.Format("data: {0}\n\n", new Random().Next(1, 100)));
					response.Flush();

					// Wait for 0.5 seconds before sending the next value.
					System.Threading.Thread.Sleep(500);
				}
				catch
				{
					break;
				}
			}

			response.Close();
		}

		public bool IsReusable
		{
			get { return false; }
		}

	}		
}
