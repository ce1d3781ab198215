namespace Sage.MINOVIO.TransactionService {
	///<summary>
	///	BatchType is an enumeration of the types of batches
	///	a BOI development partner could create
	///	<para>Possible values include:</para>
	///	<list type="bullet">
	///		<item>Automatic</item>
	///		<item>ManualWithoutTotals</item>
	///		<item>ManualWithTotals</item>
	///	</list>
	///</summary>
	public enum BatchType { Automatic = 1, [System.Obsolete] ManualWithoutTotals, [System.Obsolete] ManualWithTotals}
}
