// Calsatra.Driver.AD2CP/Parser/Command/BaseCommand.cs

using Calsatra.Driver.AD2CP.SEC;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
	/// <summary>
	/// command type.
	/// </summary>
	public enum CommandType
	{
		/// <summary>
		/// Normal.
		/// </summary>
		Normal,
		/// <summary>
		/// add a pre-fix to get command.
		/// </summary>
		GetPrefix,
		/// <summary>
		/// Add a pre-fix to set command.
		/// </summary>
		SetPrefix,
		/// <summary>
		/// Add a post-fix to get command.
		/// </summary>
		GetPostfix,
		/// <summary>
		/// Add a post-fix to set command.
		/// </summary>
		SetPostfix,
	}
}
