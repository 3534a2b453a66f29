/// <summary>
/// Holds the module name string as a compile-time constant, visible only inside this assembly.
/// </summary>
internal struct Defines {
	public const string ModuleName = "LOGMONITOR";
}
