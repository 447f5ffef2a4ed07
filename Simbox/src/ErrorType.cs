/*
 * Error categories, each pinned to an explicit int value.
 */
namespace Simbox
{
	public enum ErrorType : int
	{
		InternalError = 0,
		UnknownDevice = 1,
		UnsupportedVersion = 2
	};
}
