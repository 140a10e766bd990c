// Stand-in for the engine's in-app purchasing receipt checks (UnityEngine.Purchasing.Security, Unity IAP).
// Nothing is decoded: as on a standalone player, validation on the device is not implemented and the
// game's server judges the receipt.
namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : System.Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
		System.DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public static class Obfuscator
	{
		public static byte[] DeObfuscate(byte[] data, int[] order, int key) => data ?? new byte[0];
	}

	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

		public IPurchaseReceipt[] Validate(string unityIAPReceipt) => throw new System.NotImplementedException("No receipt validation on this platform.");
	}
}
