/*
 * Contract for product upgrade steps: Init takes the managed object name and the old install path,
 * implementers expose the old repository path and whether to ask the user, then copy dumps and
 * store the new repository path.
 */
namespace sessioninterfaces
{
	public interface INCMProductUpgrageActions
	{                
		string OldRepositaryPath
		{
			get;
		}         


		/// <summary>
		/// Actualy, this is mnessage for user
		/// </summary>
		bool NeedToAskUserAboutDumpCopying
		{
			get;
		}

		void PerformCopyDumpsAndExtensions(string from_, string to_);


		void Init(string MOName, string OldApplicationInstallationPath);

		void StoreNewRepositoryPathAndMoveProfile(string new_repos);

	}
}
