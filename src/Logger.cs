/*
 * Routes log messages to the Unity console and, by level, appends them to text files under the
 * persistent data path. Each public method first writes to the console when that is enabled, then
 * adds the current stack trace, then calls LogToFile, which checks the level's flag again and
 * picks the file. With the default switches, only errors and exceptions go to files. After Awake,
 * the instance also catches Unity's exception messages and network request errors and writes them
 * to the exception and error files.
 */
using UnityEngine;
using System;
using System.IO;

public class Logger : Singleton<Logger>
{
	/// <summary>
	/// This is public, so callers can turn stack traces off; the other switches can change only
	/// inside this class.
	/// </summary>
	public static bool writeStackTrace = true;

    private static bool logToFileNormal = false;

    private static bool logToFileAssertion = false;

    private static bool logToFileWarning = false;

    private static bool consoleLogging = true;

    private static bool logToFileError = true;

    private static bool logToFileException = true;

    /// <summary>
    /// Each level has its own file, joined to Application.persistentDataPath in LogToFile and
    /// appended to across runs.
    /// </summary>
    public static string normalFileName = "NormalLog.txt";

    public static string warningFileName = "WarningLog.txt";

    public static string errorFileName = "ErrorLog.txt";

    public static string assertionFileName = "AssertionLog.txt";

    public static string exceptionFileName = "ExceptionLog.txt";

	public static void initLogger()
	{
		// fakeInit has an empty body, so the call only reads instance.
		instance.fakeInit ();
	}

	#region Debug.log
	public static void Log(object log, UnityEngine.Object context) {
		// log console
		if (Logger.consoleLogging) {
			UnityEngine.Debug.Log (log, context);
		}
		if(Logger.writeStackTrace) {
			// The console gets the message before the trace is added, so only the file copy
			// carries the trace.
			log = string.Format("{0}\n{1}", log, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileNormal) {
			Logger.LogToFile (LogType.Log, log.ToString(), context);
		}
	}
	
	public static void Log(object log) {
		// log console
		if (Logger.consoleLogging) {
			UnityEngine.Debug.Log (log);
		}
		if(Logger.writeStackTrace) {
			log = string.Format("{0}\n{1}", log, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileNormal) {
			Logger.LogToFile (LogType.Log, log.ToString());
		}
	}
	
	public static void LogFormat(string format, params System.Object[] args) {
		// log console
		if (Logger.consoleLogging) {
			UnityEngine.Debug.LogFormat (format, args);
		}
		if(Logger.writeStackTrace) {
			// The trace is appended to the format string itself, so args are applied to the
			// message and the trace together.
			format = string.Format("{0}\n{1}", format, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileNormal) {
			Logger.LogToFile (LogType.Log, string.Format(format, args));
		}
	}
	#endregion

	#region DebugAssertion.log
	/// <summary>
	/// Assertions never go to the console. They are only written to their file, which is off by
	/// default.
	/// </summary>
	public static void LogAssertion (object log, UnityEngine.Object context) {
		if(Logger.writeStackTrace) {
			log = string.Format("{0}\n{1}", log, StackTraceUtility.ExtractStackTrace());
		}
		
		if (Logger.logToFileAssertion) {
			Logger.LogToFile (LogType.Assert, log.ToString(), context);
		}
	}
	
	public static void LogAssertion(object log) {
		if(Logger.writeStackTrace) {
			log = string.Format("{0}\n{1}", log, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileAssertion) {
			Logger.LogToFile (LogType.Assert, log.ToString());
		}
	}
	
	public static void LogAssertionFormat(string format, params System.Object[] args) {
		if(Logger.writeStackTrace) {
			format = string.Format("{0}\n{1}", format, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileAssertion) {
			Logger.LogToFile (LogType.Assert, string.Format(format, args));
		}
	}
	#endregion
	
	#region DebugWarning.log
    public static void LogWarning(object log, UnityEngine.Object context) {
		// log console
		if (Logger.consoleLogging) {
			UnityEngine.Debug.LogWarning (log, context);
		}
		if(Logger.writeStackTrace) {
			log = string.Format("{0}\n{1}", log, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileWarning) {
			Logger.LogToFile (LogType.Warning, log.ToString(), context);
		}

	}

	public static void LogWarning(object log) {
		// log console
		if (Logger.consoleLogging) {
            UnityEngine.Debug.LogWarning (log);
		}
		if(Logger.writeStackTrace) {
			log = string.Format("{0}\n{1}", log, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileWarning) {
			Logger.LogToFile (LogType.Warning, log.ToString());
		}
	}

	public static void LogWarningFormat(string format, params System.Object[] args) {
		// log console
		if (Logger.consoleLogging) {
			UnityEngine.Debug.LogWarningFormat (format, args);
		}
		if(Logger.writeStackTrace) {
			format = string.Format("{0}\n{1}", format, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileWarning) {
			Logger.LogToFile (LogType.Warning, string.Format(format, args));
		}
	}
	#endregion
	
	#region DebugError.log
    public static void LogError(object log, UnityEngine.Object context) {
		// log console
		if (Logger.consoleLogging) {
			UnityEngine.Debug.LogError (log, context);
		}
		if(Logger.writeStackTrace) {
			log = string.Format("{0}\n{1}", log, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileError) {
			Logger.LogToFile (LogType.Error, log.ToString(), context);
		}
	}
	
	public static void LogError(object log) {
		// log console
		if (Logger.consoleLogging) {
			UnityEngine.Debug.LogError (log);
		}
		if(Logger.writeStackTrace) {
			log = string.Format("{0}\n{1}", log, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileError) {
			Logger.LogToFile (LogType.Error, log.ToString());
		}
	}
	
	public static void LogErrorFormat(string format, params System.Object[] args) {
		// log console
		if (Logger.consoleLogging) {
			UnityEngine.Debug.LogErrorFormat (format, args);
		}
		if(Logger.writeStackTrace) {
			format = string.Format("{0}\n{1}", format, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileError) {
			Logger.LogToFile (LogType.Error, string.Format(format, args));
		}
	}
	#endregion
	
	#region DebugException.log
	// only consoleLogging, logToFileException are available
	// because if unity exception logging is opened
	// Debug.systemLogger.logHandler.LogException() method will be executed
	// this method call stackTrace missing and crash may not be happen.

	public static void LogException (Exception exception, UnityEngine.Object context) {
		if(Logger.consoleLogging) {
			UnityEngine.Debug.LogException (exception, context);
		}
		
		// With console logging on, Debug.LogException raises Application.logMessageReceived, and
		// HandleLog writes the file once Awake has run. This direct write therefore happens only
		// when the console is off, so each exception gets one file entry.
		if (!Logger.consoleLogging) {
			string log = exception.ToString();
			if(Logger.writeStackTrace) {
				// The context object is joined into the text here instead of being passed to
				// LogToFile.
				log = string.Format("{0}\n{1}\n{2}", exception, StackTraceUtility.ExtractStackTrace(), context);
			}
			
			if (Logger.logToFileException) {
				Logger.LogToFile (LogType.Exception, log);
			}
		}
	}
	
	public static void LogException(Exception exception) {
		if (Logger.consoleLogging) {
			UnityEngine.Debug.LogException (exception);
		}
		
		if (!Logger.consoleLogging) {
			string log = exception.ToString ();
			if (Logger.writeStackTrace) {
				log = string.Format ("{0}\n{1}", exception, StackTraceUtility.ExtractStackTrace ());
			}

			if (Logger.logToFileException) {
				Logger.LogToFile (LogType.Exception, log);		
			}
		}
    }
	#endregion
	
	static public void LogToFile(UnityEngine.LogType logType, string log, UnityEngine.Object context = null){
		string fileName = null;
		
		// The flags are checked again here, so a direct call for a disabled level writes nothing.
		if(logType == LogType.Log) {
			fileName = Logger.normalFileName;
			if(!Logger.logToFileNormal) return;
		}else if(logType == LogType.Warning) {
			fileName = Logger.warningFileName;
			if(!Logger.logToFileWarning) return;
		}else if(logType == LogType.Assert) {
			fileName = Logger.assertionFileName;
			if(!Logger.logToFileAssertion) return;
		}else if(logType == LogType.Error) {
			fileName = Logger.errorFileName;
			if(!Logger.logToFileError) return;
		}else if(logType == LogType.Exception) {
			fileName = Logger.exceptionFileName;
			if(!Logger.logToFileException) return;
		}
	
		// AppendText creates the file if it is missing and adds to its end; the using block
		// disposes the writer even if a write throws.
		using(StreamWriter sw = File.AppendText(UnityEngine.Application.persistentDataPath + "/" + fileName))
		{
			sw.WriteLine(log);
			if(context != null) sw.WriteLine(context.ToString());
			sw.Close();
		}
	}
	
	private void fakeInit() {

	}

	protected override void Awake() {
		// Every message Unity logs, including uncaught exceptions, reaches HandleLog, which keeps
		// only the Exception type.
		Application.logMessageReceived += HandleLog;
		// Network request failures are written to the error file without reaching the console.
		NetworkManager.instance.onRequestError += this.onRequestError;
	}
	
	private void OnDestroy() {
		Application.logMessageReceived -= HandleLog;
	}
	
	public void HandleLog(string logString, string stackTrace, LogType type)
	{
		if (type == LogType.Exception) {
			string log = logString;
			if(Logger.writeStackTrace) {
				// Unity supplies the exception's own stack trace, so no trace is captured here.
				log = string.Format("{0}\n{1}", logString, stackTrace);
			}
			if (Logger.logToFileException) {
				Logger.LogToFile (LogType.Exception, log);
			}
		}
	}

	public void onRequestError(ToS_Base req, NetworkManager.ErrorReason errorReason, object errorData, System.Action<ToC_Base> callback) 
	{
        string log = string.Format("packet : {0}\r\nerror reason : {1}\r\nerrorData : {2}", req, errorReason, errorData);
		if(Logger.writeStackTrace) {
			log = string.Format("{0}\n{1}", log, StackTraceUtility.ExtractStackTrace());
		}
		if (Logger.logToFileError) {
			Logger.LogToFile (LogType.Error, log);
		}
	}
}
