/*
 * Three values for a promise's state: still pending, fulfilled or rejected.
 */
namespace Lantevan {
	public enum PromiseState {
		Pending,
		Fulfilled,
		Rejected
	}
}
