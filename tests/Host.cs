using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BernieMod;
using RoR2;
using RoR2.ContentManagement;
using Stubs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BernieMod.Tests
{
	/// <summary>
	/// Starts the game once for all tests, as the example does: a config file with one value set,
	/// a test tone among the sounds and the audio capture on, then the plugin DLL through the
	/// BepInEx loader. Each test starts a new run with Bernie as the player.
	/// </summary>
	public static class Host
	{
		public static readonly string Capture = Path.Combine(AppContext.BaseDirectory, "capture.raw");
		public const float Tone = 0.5f;

		static Host()
		{
			var config = Path.Combine(BepInEx.Paths.ConfigPath, BerniePlugin.MODUID + ".cfg");
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			File.WriteAllText(config, "[Audio]\nSFX volume = 0.5\n");
			var tone = Enumerable.Repeat((short)(Tone * 32768), 4410).ToArray();
			foreach (var key in new[] { "test_tone", "vo_ask", "test_var_1", "test_var_2", "test_var_3" })
				WriteWav(Path.Combine(AppContext.BaseDirectory, "Sounds", key + ".wav"), 1, 44100, tone);
			File.Delete(Capture);
			setenv("WINMM_CAPTURE", Capture, 1);
			Game.quiet = true;
			Game.Boot(Path.Combine(AppContext.BaseDirectory, "BernieMod.dll"));
		}

		/// <summary>The device stand-in reads the native environment, which .NET's own setter leaves alone.</summary>
		[DllImport("libc")]
		private static extern int setenv(string name, string value, int overwrite);

		public static SurvivorDef Survivor => Game.Survivors.Single();
		public static ContentPack Pack => ContentManager.allLoadedContentPacks.Single(p => p.identifier == BerniePlugin.MODUID);

		/// <summary>A new run with Bernie at the origin, past his spawn state, never critting.</summary>
		public static CharacterBody Start()
		{
			Game.StartRun();
			var bernie = Game.SpawnPlayer(Survivor, Vector3.zero);
			bernie.baseCrit = bernie.baseRegen = 0f;
			bernie.RecalculateStats();
			Engine.Run(0.6f);
			Game.log.Clear();
			return bernie;
		}

		public static CharacterBody Enemy(float x, float z, bool elite = false, bool boss = false, string master = "LemurianMaster")
		{
			var body = Game.Spawn(master, new Vector3(x, 0f, z), TeamIndex.Monster, elite, boss);
			body.baseCrit = body.baseRegen = 0f;
			body.RecalculateStats();
			return body;
		}

		public static CharacterBody Ally(float x, float z)
		{
			var body = Game.Spawn("CommandoMonsterMaster", new Vector3(x, 0f, z), TeamIndex.Player);
			body.baseRegen = 0f;
			body.RecalculateStats();
			return body;
		}
		public static float Lost(CharacterBody body) => body.maxHealth - body.healthComponent.health;

		/// <summary>Runs fixed steps until the machine leaves the state; returns the seconds it took.</summary>
		public static float Until(CharacterBody body, string machine, string state)
		{
			float start = Time.time;
			while (StateOn(body, machine) == state && Time.time - start < 10f) Engine.Frame();
			return Time.time - start;
		}

		/// <summary>Once earlier sounds are over, the loudest left and right samples played in the half second after play.</summary>
		public static (float left, float right) Listen(Action play)
		{
			Thread.Sleep(300);
			long from = new FileInfo(Capture).Length / 4 * 4;
			play();
			Thread.Sleep(500);
			var bytes = File.ReadAllBytes(Capture).Skip((int)from).ToArray();
			float l = 0f, r = 0f;
			for (int i = 0; i + 3 < bytes.Length; i += 4)
			{
				l = Math.Max(l, Math.Abs(BitConverter.ToInt16(bytes, i) / 32767f));
				r = Math.Max(r, Math.Abs(BitConverter.ToInt16(bytes, i + 2) / 32767f));
			}
			return (l, r);
		}

		public static void Aim(CharacterBody body, Vector3 at) => body.inputBank.aimDirection = at - body.inputBank.aimOrigin;

		public static string StateOn(CharacterBody body, string machine) =>
			EntityStateMachine.FindByCustomName(body.gameObject, machine).state?.GetType().Name;

		public static void WriteWav(string path, int channels, int rate, short[] samples, int bits = 16)
		{
			using var w = new BinaryWriter(File.Create(path));
			int bytes = samples.Length * 2;
			w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVEfmt ".ToCharArray());
			w.Write(16); w.Write((short)1); w.Write((short)channels); w.Write(rate); w.Write(rate * channels * 2);
			w.Write((short)(channels * 2)); w.Write((short)bits);
			w.Write("data".ToCharArray()); w.Write(bytes);
			foreach (var s in samples) w.Write(s);
		}
	}
}
