/*
 * Classifies licence failures: general, seat limits exceeded or insufficient licence.
 */
namespace R3.Avalanche.Types
{
	public enum LicenceExceptionTypes
	{
		General,
		ServerSeatLimitsExceeded,
		InsufficientLicense
	}
}
