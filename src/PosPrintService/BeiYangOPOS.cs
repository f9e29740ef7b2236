namespace PosPrintService
{
	/// <summary>
	/// The name the handlers use for the receipt-printer SDK wrapper.
	/// </summary>
	public class BeiYangOPOS : ComBeiYangOPOS
	{
	}
}
