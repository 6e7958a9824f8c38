/*
 * Json.NET trace writer that reports Verbose as its filter level, so all levels pass, but Trace
 * discards each message.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json.Serialization;

namespace Configurator
{
	public class TraceWriter : ITraceWriter
	{
		public TraceLevel LevelFilter
		{
			get
			{
				return TraceLevel.Verbose;
			}
		}

		public void Trace(TraceLevel level, string message, Exception ex)
		{
		}
	}
}
