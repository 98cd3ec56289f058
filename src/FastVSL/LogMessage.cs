/*
 * Pairs a log message with its stack trace; ToString gives the message, a newline, the stack and a
 * blank line, e.g. "m\ns\n\n".
 */
namespace FastVSL
{
	public class LogMessage
	{
		private readonly string _message;
		private readonly string _stack;

		public LogMessage(string message, string stack)
		{
			_message = message;
			_stack = stack;
		}

		public override string ToString()
		{
			var tmpString = string.Empty;
			tmpString += _message + "\n";
			tmpString += _stack + "\n\n";
			return tmpString;
		}
	}
}
