/*
 * Text output, alert and commentary channels; writes take a format string with params arguments,
 * and Alert has an overload with no message plus Cancel.
 */
namespace PowerLanguage {
	public interface IOutput {
		void Write(string format, params object[] args);
		void WriteLine(string format, params object[] args);
		void Clear();
	}

	public interface IAlert {
		void Alert();
		void Alert(string format, params object[] _args);
		void Cancel();

		bool Enabled           { get; }
		bool CheckAlertLastBar { get; }
	}

	public interface IExpertCommentary {
		bool Enabled         { get; }
		bool AtCommentaryBar { get; }

		void Write(string format, params object[] _args);
		void WriteLine(string format, params object[] _args);
	}
}
