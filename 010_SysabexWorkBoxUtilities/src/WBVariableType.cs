namespace Sysabex.WorkBox.Utilities
{
	///<summary>
	///Type of a variable
	///</summary>
	public enum WBVariableType
	{
		/// <summary>
		/// String
		/// </summary>
		String,
		/// <summary>
		/// Int32
		/// </summary>
		Int,
		/// <summary>
		/// Bool
		/// </summary>
		Bool, 
		/// <summary>
		/// Double
		/// </summary>
		Double,
		///<summary>
		///DateTime
		///</summary>
		DateTime,
		/// <summary>
		/// Guid
		/// </summary>
		Guid,
		///<summary>
		///Hashtable
		///</summary>
		Hashtable,
		/// <summary>
		/// System.Object
		/// </summary>
		Object
	}
}
