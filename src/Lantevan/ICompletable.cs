namespace Lantevan {
	/// <summary>
	/// Something a script can wait on until it reports complete.
	/// </summary>
	public interface ICompletable {
		bool complete { get; }
	}
}
