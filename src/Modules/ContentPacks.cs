/*
 * Registers the plugin as a content pack provider. When the game loads content, it copies
 * Content's lists into one ContentPack under the plugin's identifier. Initialize must run before
 * the game collects providers, or the pack is never asked for.
 */
using System.Collections;
using RoR2.ContentManagement;

namespace BernieMod.Modules
{
	/// <summary>
	/// Hands everything in Content to the game as the plugin's content pack.
	/// </summary>
	internal class ContentPacks : IContentPackProvider
	{
		internal ContentPack contentPack = new ContentPack();

		public string identifier => BerniePlugin.MODUID;

		public void Initialize()
		{
			ContentManager.collectContentPackProviders += addContentPackProvider => addContentPackProvider(this);
		}

		public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
		{
			contentPack.identifier = identifier;
			// ToArray snapshots the lists at this moment, so later additions to Content stay out
			// of the pack.
			contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
			contentPack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
			contentPack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
			contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
			contentPack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
			contentPack.skillDefs.Add(Content.skillDefs.ToArray());
			contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
			contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
			contentPack.buffDefs.Add(Content.buffDefs.ToArray());

			args.ReportProgress(1f);
			yield break;
		}

		public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
		{
			// The game receives a copy of the filled pack in args.output; nothing else is
			// generated here.
			ContentPack.Copy(contentPack, args.output);
			args.ReportProgress(1f);
			yield break;
		}

		public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
		{
			args.ReportProgress(1f);
			yield break;
		}
	}
}
