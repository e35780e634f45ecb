/*
 * Wraps another Unity log handler and prefixes each formatted message with a severity label and,
 * on the main thread given to the constructor, the frame count and game time; exceptions and blank
 * formats pass through unchanged.
 */
using System;
using System.Threading;
using UnityEngine;

namespace UnityTools
{
	public class LogFormatter : ILogHandler
	{
		private readonly ILogHandler _destinationLogHandler;
		private Thread _mainThread;
		
		public LogFormatter(ILogHandler destinationLogHandler, Thread mainThread)
		{
			_destinationLogHandler = destinationLogHandler;
			_mainThread = mainThread;
		}

		/// <summary>
		/// Ordered to match Unity's LogType values (Error, Assert, Warning, Log, Exception), so the
		/// enum value indexes it directly.
		/// </summary>
		private static readonly string[] SEVERITY_LABELS = {"[ERROR]","[ASSERT]","[WARN]","[INFO]","[EXCEPTION]"};

		public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) {
			
			if (String.IsNullOrWhiteSpace (format)) {
				_destinationLogHandler.LogFormat (logType, context, format, args);
				return;
			}
			
			string threadString = "[Called from a secondary Thread]";
			if (Thread.CurrentThread == _mainThread) {
				threadString = $"{Time.frameCount} ({Time.time.ToString("0.000")})";
			}
			_destinationLogHandler.LogFormat(logType, context, SEVERITY_LABELS[(int)logType]
				                                + " " + threadString + ": " + format, args);
		}

		public void LogException(Exception exception, UnityEngine.Object context) {
			_destinationLogHandler.LogException(exception, context);
		}
	}
}
