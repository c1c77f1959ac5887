namespace Sysabex.WorkBox.Utilities 
{
	///<summary>
	///Launch form of a workflow
	///</summary>
	public enum WBLaunchFormType
	{
		///<summary>
		///Quick form
		///</summary>
		QuickForm,
		///<summary>
		///Custom .NET form
		///</summary>
		CustomForm,
		///<summary>
		///Microsoft InfoPath form
		///</summary>
		InfoPathForm,
		///<summary>
		///No launch form present
		///</summary>
		None
	};
}
