/*
 * Logs a message prefixed with the caller object's type and the calling method's name, but only
 * while debugging is true.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class SPDebug
{
	public static bool debugging = true;

	/// <summary>
	/// Blocks inlining so frame 1 of the stack trace is the caller rather than a frame above it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void Log(object callingClass, string message)
	{
		if (!debugging)
			return;

		StackTrace stackTrace = new StackTrace();
		StackFrame callStack = stackTrace.GetFrame(1);

		if (callStack == null)
			return;

		string methodName = callStack.GetMethod().Name;
		UnityEngine.Debug.Log(callingClass.GetType() + "::" + methodName + ":: " + message);
	}
}
