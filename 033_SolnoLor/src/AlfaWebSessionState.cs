/*
 * Passes every session operation (indexer, Remove, SessionID, Timeout, Abandon) straight through
 * to the wrapped HttpSessionState, exposing it as IAlfaSessionState.
 */
using System.Web.SessionState;
using QuanoLix;

namespace SolnoLor
{
	public class AlfaWebSessionState : IAlfaSessionState
	{
		private readonly HttpSessionState _sessionState;

		public AlfaWebSessionState(HttpSessionState httpSessionState)
		{
			_sessionState = httpSessionState;
		}

		public object this[string key]
		{
			get { return _sessionState[key]; }
			set { _sessionState[key] = value;}
		}

		public void Remove(string key) => _sessionState.Remove(key);

		public string SessionID => _sessionState.SessionID;
		public int Timeout => _sessionState.Timeout;
		public void Abandon() { _sessionState.Abandon(); }
	}
}
