namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Supported command syntax on the BBP
    /// </summary>
	public enum CommandSyntaxType
	{
		/// <summary>
		/// Get Synax.
		/// </summary>
		GetOnly = 0,
		/// <summary>
		/// Set Synax.
		/// </summary>
		SetOnly = 1,
		/// <summary>
		/// Command prefix Syntax.
		/// </summary>
		Prefix = 2,
		/// <summary>
		/// Command postfix syntax.
		/// </summary>
		Postfix = 3
	}
}
