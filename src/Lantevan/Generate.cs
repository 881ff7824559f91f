namespace Lantevan {
	/// <summary>
	/// Only named by a using alias; no member is called.
	/// </summary>
	public static class Generate {
	}
}
