/*
 * Logger that discards everything: every write, conditional write and flush does nothing, Mask
 * always reads 0 and ignores assignment, and GetText returns an empty string. One shared instance
 * is created on first access to Instance.
 */
using System;

namespace BrimeLor
{
	public class DummyLogger : ILogger, ISimpleLogger
	{
		static DummyLogger _instance;

		public static DummyLogger Instance
		{
			get
			{
				if (_instance == null)
					_instance = new DummyLogger();
				return _instance;
			}
		}

        public void WriteLine(string text)
        {
        }

        public void flush()
        {
        }
        
		public void WriteLine(string line, long tags)
		{
		}

		public const string NAME = "Dummy";
		public string Name 
		{
			get { return NAME; }
		}
		
		/// <summary>
		/// The callback is never invoked, so the message text is never built.
		/// </summary>
		public void WriteLineIf(Func<string> logstr, long tags)
		{
		}

		public long Mask
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

        public string GetText()
        {
            return string.Empty;
        }
    }
}
