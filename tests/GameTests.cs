/*
 * Drives the plugin end to end through the host: display and language texts, WAV loading, sound
 * variants, panning and distance fade, device level and SFX volume, the special's voice line,
 * config defaults, dev hotkeys and model animation. Most facts start from the body Host.Start()
 * returns and move time with Engine.Frame or Engine.Run, giving a tapped skill two frames before
 * reading its effect. Facts that change the SFX volume or the hotkey entry set them back before
 * ending.
 */
using System;
using System.IO;
using System.Linq;
using BernieMod.Modules;
using BernieMod.Survivors.Bernie;
using BernieMod.Survivors.Bernie.Components;
using RoR2;
using Stubs;
using UnityEngine;
using Xunit;

namespace BernieMod.Tests
{
	public class GameTests
	{
		[Fact]
		public void CharacterSelectShowsTheDisplayAndTheTexts()
		{
			var display = Host.Survivor.displayPrefab;
			Assert.True(display.GetComponent<BernieAnimator>());
			Assert.Equal(new[] { "ChassisMesh", "BodyMesh", "HeadMesh", "ArmMeshMesh", "ArmMittenMesh", "MittensMesh" },
				display.GetComponent<ChildLocator>().transformPairs.Select(p => p.name));
			var infos = display.GetComponent<CharacterModel>().baseRendererInfos;
			Assert.Equal(6, infos.Length);
			Assert.All(infos, i => Assert.Equal("HGStandard", i.defaultMaterial.shader.name));
			// Same, not Equal: the single skin must hold the very array the model uses, so a
			// change to one shows in the other.
			Assert.Same(infos, display.GetComponent<ModelSkinController>().skins.Single().rendererInfos);

			string Text(string token) => RoR2.Language.GetString(token);
			Assert.Equal("Bernie", Text(Host.Survivor.displayNameToken));
			Assert.Equal("The Senator from the Cold Seats", Text(Host.Survivor.bodyPrefab.GetComponent<CharacterBody>().subtitleNameToken));
			foreach (var token in new[] { "DESCRIPTION", "LORE", "OUTRO_FLAVOR", "OUTRO_FAILURE", "PASSIVE_NAME" })
				Assert.NotEqual(token, Text("SYTEZO_BERNIE_" + token).Replace("SYTEZO_BERNIE_", ""));
			Assert.Contains("Redistribute 30% of the damage", Text("SYTEZO_BERNIE_SECONDARY_TAX_DESCRIPTION"));
			var ask = Host.Pack.skillDefs.Last();
			Assert.Equal("I Am Once Again Asking", Text(ask.skillNameToken));
			Assert.Contains("take <style=cIsDamage>400% damage</style>, and", Text(ask.skillDescriptionToken));
			Assert.StartsWith("<style=cKeywordName>Solidarity", Text(ask.keywordTokens[1]));
		}

		[Fact]
		public void LoadWavAveragesChannelsResamplesAndRefusesOtherThan16Bit()
		{
			var path = Path.Combine(Path.GetTempPath(), "bernie-test.wav");
			// Two channels at 22050 Hz with samples alternating 16384 and 0 make 100 frames of
			// (16384, 0); averaging each gives 8192, which is 0.25 of full scale 32768.
			Host.WriteWav(path, 2, 22050, Enumerable.Range(0, 200).Select(i => (short)(i % 2 == 0 ? 16384 : 0)).ToArray());
			var mono = BernieAudioEngine.LoadWav(path);
			// 200 samples from 100 frames means each input frame must become two, i.e. output at
			// twice 22050 Hz.
			Assert.Equal(200, mono.Length);
			Assert.All(mono, s => Assert.Equal(0.25f, s, 3));
			var piped = File.ReadAllBytes(path);
			// Offset 40 is the data chunk's size field in the plain 44-byte WAV header; an
			// unbounded size must still yield just the 200 samples present.
			BitConverter.GetBytes(uint.MaxValue).CopyTo(piped, 40);
			File.WriteAllBytes(path, piped);
			Assert.Equal(200, BernieAudioEngine.LoadWav(path).Length);
			Host.WriteWav(path, 1, 44100, new short[10], bits: 8);
			Assert.Throws<InvalidDataException>(() => BernieAudioEngine.LoadWav(path));
		}

		[Fact]
		public void VariantsOfAKeyAreGroupedAndNeverRepeatedInARow()
		{
			Host.Start();
			Assert.True(BernieSound.Has("test_var"));
			Assert.False(BernieSound.Has("test_var_1"));
			var picks = Enumerable.Range(0, 30).Select(_ => BernieSound.Play("test_var", Vector3.zero)).ToList();
			picks.ForEach(BernieSound.Stop);
			Assert.Equal(3, picks.Select(v => v.data).Distinct().Count());
			// Zip pairs each pick with the one before it, so no two plays in a row may use the
			// same clip data.
			Assert.All(picks.Skip(1).Zip(picks), p => Assert.NotSame(p.First.data, p.Second.data));
		}

		[Fact]
		public void SoundIsPannedAndFadedByDistanceFromTheCamera()
		{
			Host.Start();
			var cam = CameraRigController.readOnlyInstancesList[0].sceneCam.transform;
			var right = BernieSound.Play("test_tone", cam.position + cam.right * 10f);
			float gain = 0.7f * 0.5f;
			Assert.Equal(gain * Mathf.Sqrt(0.2f), right.left, 3);
			// Ten units to the camera's right splits the 0.35 gain by equal power, sqrt(0.2) and
			// sqrt(0.8), whose squares sum to one: about 0.157 left and 0.313 right.
			Assert.Equal(gain * Mathf.Sqrt(0.8f), right.right, 3);
			var faded = BernieSound.Play("test_tone", cam.position + cam.forward * 62.5f);
			Assert.Equal(gain * 0.5f * Mathf.Sqrt(0.5f), faded.left, 3);
			var voice = BernieSound.Play("test_tone", cam.position + cam.forward * 62.5f, null, true);
			// The fourth argument marks a voice line; at the same 62.5 units it keeps 1 − 37.5/135
			// ≈ 0.72 of its gain, where the effect above kept 0.5.
			Assert.Equal(0.7f * (1f - 37.5f / 135f) * Mathf.Sqrt(0.5f), voice.left, 3);
			Assert.Null(BernieSound.Play("no_such_sound", Vector3.zero));
			new[] { right, faded, voice }.ToList().ForEach(BernieSound.Stop);
		}

		[Fact]
		public void APlayedSoundReachesTheDeviceWithItsGainAndPanAndTheSfxVolume()
		{
			Host.Start();
			var cam = CameraRigController.readOnlyInstancesList[0].sceneCam.transform;
			var (left, right) = Host.Listen(() => BernieSound.Play("test_tone", cam.position + cam.right * 10f));
			Assert.Equal(Host.Tone * 0.35f * Mathf.Sqrt(0.2f), left, 2);
			Assert.Equal(Host.Tone * 0.35f * Mathf.Sqrt(0.8f), right, 2);
			RoR2.Console.instance.SubmitCmd(null, "volume_sfx 50");
			var half = Host.Listen(() => BernieSound.Play("test_tone", cam.position + cam.right * 10f));
			// The volume goes back to 100 before asserting, so a failed check cannot leave it at
			// half for other facts.
			RoR2.Console.instance.SubmitCmd(null, "volume_sfx 100");
			Assert.Equal(right / 2f, half.right, 2);
		}

		[Fact]
		public void TheSkillsSpeakTheirVoiceLines()
		{
			var bernie = Host.Start();
			var (left, right) = Host.Listen(() =>
			{
				Game.Tap(bernie, "special");
				Engine.Frame();
				Engine.Frame();
			});
			Assert.Equal(Host.Tone * 0.7f * Mathf.Sqrt(0.5f), left, 2);
			Assert.Equal(left, right, 2);
		}

		[Fact]
		public void TheConfigFileValuesAreUsedAndDefaultsWritten()
		{
			Assert.Equal(0.5f, BernieConfig.sfxVolume.Value);
			Assert.Equal(1f, BernieConfig.voiceVolume.Value);
			var file = File.ReadAllText(Config.MyConfig.ConfigFilePath);
			Assert.Contains("SFX volume = 0.5", file);
			Assert.Contains("Voice volume = 1", file);
			Assert.Contains("Enable dev hotkeys = false", file);
		}

		[Fact]
		public void DevHotkeysAreOffByDefaultAndSendTheirCommandsInOrder()
		{
			Host.Start();
			Assert.False(BernieDevTools.enabledDev);
			Assert.Empty(Engine.Behaviours.OfType<BernieDevTools>());
			// Binding the same section and key again returns the entry the plugin reads, so this
			// turns the hotkeys on before Init runs again.
			Config.MyConfig.Bind("Dev", "Enable dev hotkeys", false, "").Value = true;
			BernieDevTools.Init();
			Input.PressKey(KeyCode.F5);
			Engine.Frame();
			Assert.Equal(new[] { "god 1", "no_enemies 1", "stage1_pod 0" }.Select(c => "console (Player): " + c), Game.log.Where(l => l.StartsWith("console")));
			Config.MyConfig.Bind("Dev", "Enable dev hotkeys", false, "").Value = false;
			BernieDevTools.enabledDev = false;
			UnityEngine.Object.DestroyImmediate(Engine.Behaviours.OfType<BernieDevTools>().Single().gameObject);
		}

		[Fact]
		public void TheBackflipMakesOneTurnAndTheAskingArmShowsOnlyWhileAsking()
		{
			var bernie = Host.Start();
			var model = bernie.GetComponent<ModelLocator>().modelTransform;
			var chassis = model.GetComponentsInChildren<Transform>(true).Single(t => t.name == "Chassis");
			var arm = model.GetComponentsInChildren<Transform>(true).Single(t => t.name == "AskArm");
			var rest = chassis.rotation;
			BernieAnimator.Find(bernie.gameObject).Backflip();
			Engine.Run(0.33f);
			// Angles are read on the up axis: 150–180° after 0.33 s is mid-turn, and under 5° at
			// 0.73 s means one full turn back to rest.
			Assert.InRange(Angle(rest, chassis.rotation), 150f, 180f);
			Engine.Run(0.4f);
			Assert.InRange(Angle(rest, chassis.rotation), 0f, 5f);

			Assert.False(arm.gameObject.activeSelf);
			Game.Tap(bernie, "special");
			Engine.Run(0.5f);
			Assert.True(arm.gameObject.activeSelf);
			Engine.Run(1.5f);
			Assert.False(arm.gameObject.activeSelf);
		}

		private static float Angle(Quaternion a, Quaternion b) => Vector3.Angle(a * Vector3.up, b * Vector3.up);
	}
}
