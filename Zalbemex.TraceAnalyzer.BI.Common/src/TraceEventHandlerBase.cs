using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
	/// <summary>
	/// Handler to catch trace events of different types.
	/// </summary>
	public class TraceEventHandlerBase
	{
		/// <summary>
		/// This implementation can be overridden by subclasses.
		/// </summary>
		/// <param name="eventValues">The event values.</param>
		public virtual void OnEvent(Dictionary<string, object> eventValues)
		{
		}
	}
}
