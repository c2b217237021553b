using System.Runtime.CompilerServices;

// The tests start the tool with the services its Main registers.
[assembly: InternalsVisibleTo("TS_Factory_Settings.Tests")]
