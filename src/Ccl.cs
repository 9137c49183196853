/*
 * Declares Ccl, a public class in the TORDEREL namespace with no members.
 */
namespace TORDEREL {
	public class Ccl {
	}
}
