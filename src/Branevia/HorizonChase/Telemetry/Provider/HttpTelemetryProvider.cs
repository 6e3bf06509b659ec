using System.Collections;
using System.Text;
using Branevia.HorizonChase.Telemetry.Model;
using Branevia.Util;
using UnityEngine;
using UnityEngine.Networking;

namespace Branevia.HorizonChase.Telemetry.Provider
{
	/// <summary>
	/// Posts each event as JSON to the telemetry server, one request per event. A failed request is
	/// only logged; the event is not retried or queued.
	/// </summary>
	public class HttpTelemetryProvider : ITelemetryProvider
	{
		private const string EventsUrl = "https://telemetry-api.example/Prod/events";

		private bool m_running;

		public bool Initialize()
		{
			m_running = true;
			return true;
		}

		/// <summary> The event is written at once, so later changes to it don't alter what is sent. </summary>
		public bool SubmitEvent(TelemetryEvent p_evt)
		{
			if (!m_running || p_evt == null)
			{
				return false;
			}

			EventProxy.StartCoroutine(Post(JsonUtility.ToJson(p_evt)));
			return true;
		}

		public void Shutdown()
		{
			m_running = false;
		}

		private static IEnumerator Post(string p_json)
		{
			var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(p_json)) { contentType = "application/json" };
			using (var request = new UnityWebRequest(EventsUrl, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), upload))
			{
				request.SetRequestHeader("Content-Type", "application/json");
				yield return request.SendWebRequest();

				if (request.isNetworkError || request.isHttpError)
				{
					Debug.LogWarning("[Telemetry] Event not sent: " + request.error);
				}
			}
		}
	}
}
