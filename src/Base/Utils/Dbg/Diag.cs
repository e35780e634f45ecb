/*
 * Central logging and assertion helper that writes through Unity's Debug log. Once Init has
 * supplied an ExecuteOnMainThread, Log calls made off the main thread are queued to run there.
 * Before Init, Log writes directly from whichever thread calls it. ValidationError either logs or
 * throws, depending on whether DuringValidation is currently set.
 */
using System;
using System.Diagnostics;
using Base.Core;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Base.Utils.Dbg
{
	public static class Diag
	{
		/// <summary>
		/// Reference-counted flag that ValidationError reads as a bool.
		/// </summary>
		public static readonly RefCountedBool DuringValidation = new RefCountedBool();
		private static ExecuteOnMainThread _executeOnMainThread;

		public static void Init(ExecuteOnMainThread executeOnMainThread)
		{
			// Only the first non-null value takes effect; later calls are ignored.
			if ( _executeOnMainThread == null )
				_executeOnMainThread = executeOnMainThread;
		}

		/// <summary>
		/// When DEBUG is not defined, calls to Assert are removed at compile time, including
		/// evaluation of their arguments.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Assert(bool condition, string message = null, object context = null)
		{
			if ( condition )
				return;
			if ( message == null )
				message = new StackTrace(true).GetFrame(1)?.ToString();
			Log(LogCategory.Assert, "Assert failed: " + message, context);
		}

		public static void Log(LogCategory logCategory, string message, object context = null)
		{
			if ( _executeOnMainThread == null || _executeOnMainThread.IsMainThread() )
			{
				LogInternal(logCategory, message, context);
				return;
			}
			// The category, message and context are captured and logged later on the main thread.
			_executeOnMainThread.ScheduleAction(() =>
			{
				LogInternal(logCategory, message, context);
			});
		}

		private static void LogInternal(LogCategory logCategory, string message, object context)
		{
			switch ( logCategory )
			{
				case LogCategory.Message:
					Debug.Log(message, context as UnityEngine.Object);
					break;
				case LogCategory.Warning:
					Debug.LogWarning(message, context as UnityEngine.Object);
					break;
				case LogCategory.Error:
				case LogCategory.Assert:
					Debug.LogError(message, context as UnityEngine.Object);
					break;
				// For this category the context must be the Exception itself; the message is
				// logged on a separate line.
				case LogCategory.Exception:
					Debug.LogError("Exception: " + message);
					Debug.LogException(context as Exception);
					break;
			}
		}

		public static void LogMessage(string message, object context = null) => Log(LogCategory.Message, message, context);

		public static void LogWarning(string message, object context = null) => Log(LogCategory.Warning, message, context);

		public static void LogError(string message, object context = null) => Log(LogCategory.Error, message, context);

		public static void LogException(Exception e, string message) => Log(LogCategory.Exception, message, e);

		public static void ValidationError(string message)
		{
			// Inside a validation scope the error is logged and execution continues; outside one
			// it is thrown.
			if ( DuringValidation )
				Log(LogCategory.Error, "Validation error: $" + message);
			else
				throw new ValidationException(message);
		}
	}
}
