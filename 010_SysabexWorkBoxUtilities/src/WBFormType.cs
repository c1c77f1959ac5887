namespace Sysabex.WorkBox.Utilities
{
	///<summary>
	///Form type of a workflow
	///</summary>
	public enum WBFormType
	{
		///<summary>
		///Quick form
		///</summary>
		QuickForm,
		///<summary>
		///Microsoft InfoPath form
		///</summary>
		InfoPathForm,
		///<summary>
		///Custom .NET form
		///</summary>
		CustomForm,
		///<summary>
		///No form present
		///</summary>
		None
	};
}
