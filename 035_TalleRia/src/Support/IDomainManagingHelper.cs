/*
 * Exposes a single read-only domain string to callers.
 */
using Microsoft.Extensions.Options;

namespace TalleRia.Support {
	public interface IDomainManagingHelper {
		string Domain { get; }
	}
}
