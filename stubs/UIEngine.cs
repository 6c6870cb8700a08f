// Stand-in for the UI engine, a host program that shows the interactive test pages: it writes
// which page opens, with its parameters, and reads the person's verdict as one line.

using UIEngine.Utilities;

namespace UIEngine
{
    /// <summary>
    /// The UI engine's interface, on a text reader and writer (the console in the example).
    /// </summary>
    public class uiEngineServerInterfaces
    {
        private readonly TextReader _reader;
        private readonly TextWriter _writer;

        /// <summary>
        /// Initializes a new instance of the <see cref="uiEngineServerInterfaces"/> class.
        /// </summary>
        public uiEngineServerInterfaces(TextReader reader, TextWriter writer)
        {
            _reader = reader;
            _writer = writer;
        }

        /// <summary>
        /// Opens a test page.
        /// </summary>
        public Task InvokeUI(string idmName, ushort subTestId, string page, List<SubTestParam> parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var shown = string.Join(" ", parameters.Select(p => $"{p.Name}={p.Value}"));
            _writer.WriteLine($"[UI] {idmName} opens subtest {subTestId} page {page} {shown}".TrimEnd());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the person's verdict (Passed, Failed); "" while there is none.
        /// </summary>
        public Task<string> GetTestStatus()
        {
            _writer.WriteLine("[UI] verdict (Passed/Failed)?");
            return Task.FromResult(_reader.ReadLine()?.Trim());
        }

        /// <summary>
        /// Returns the error codes of the last test; the person gives none here.
        /// </summary>
        public Task<List<string>> GetTestErrorCodes()
        {
            return Task.FromResult(new List<string>());
        }
    }
}

namespace UIEngine.Utilities
{
    /// <summary>
    /// A parameter handed to a test page.
    /// </summary>
    public class SubTestParam
    {
        /// <summary>
        /// The parameter's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The parameter's value.
        /// </summary>
        public string Value { get; set; }
    }
}

namespace Utilities
{
    /// <summary>
    /// Who consumes a diagnostic.
    /// </summary>
    public enum DiagConsumerEnum
    {
        /// <summary>
        /// The agent's service.
        /// </summary>
        Service,
    }
}
