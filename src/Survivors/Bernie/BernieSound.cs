/*
 * Loads WAV clips from a Sounds folder beside the plugin, files them under group keys so that
 * numbered variants share one key, and plays them through BernieAudioEngine with its own distance
 * fade and stereo pan. Play picks a variant, computes starting left/right gains, and adds the
 * voice to a shared tracked list. A persistent Updater object then recomputes those gains every
 * frame from the camera until the voice is flagged stopped. Without Init, groups stays empty and
 * Play returns null. If the engine does not start, no Updater is created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;

namespace BernieMod.Survivors.Bernie
{
	public static class BernieSound
	{
		// Key = group name (e.g. "sfx_mitten"), value = resampled clip variants sharing that name.
		private static readonly Dictionary<string, float[][]> groups = new Dictionary<string, float[][]>();
		/// <summary>
		/// Index of the variant last played in each group, so Play can avoid the same clip twice in
		/// a row.
		/// </summary>
		private static readonly Dictionary<string, int> lastPick = new Dictionary<string, int>();
		/// <summary>
		/// Live sounds whose gains are refreshed each frame; Play adds to this list and Updater
		/// removes from it, both while holding a lock on the list.
		/// </summary>
		private static readonly List<Tracked> tracked = new List<Tracked>();

		/// <summary>
		/// Load every .wav in Sounds/ and start the audio backend.
		/// Clips are grouped by name; one is picked at random per play.
		/// </summary>
		public static void Init()
		{
			// The folder is looked up next to the plugin's assembly file; if it is missing,
			// nothing loads and the audio engine is never started.
			var folder = Path.Combine(Path.GetDirectoryName(BerniePlugin.instance.Info.Location), "Sounds");
			if (!Directory.Exists(folder))
			{
				Log.Error("BernieSound: missing folder " + folder);
				return;
			}

			var loaded = new List<(string name, float[] data)>();
			foreach (var file in Directory.GetFiles(folder, "*.wav"))
			{
				// A clip that fails to load is logged and skipped, so the remaining files still
				// load.
				try
				{
					loaded.Add((Path.GetFileNameWithoutExtension(file), BernieAudioEngine.LoadWav(file)));
				}
				catch (Exception e)
				{
					Log.Warning("BernieSound: " + e.Message);
				}
			}

			// Variants are sorted by file name so each index maps to the same clip on every run.
			foreach (var group in loaded.GroupBy(c => GroupKey(c.name)))
				groups[group.Key] = group.OrderBy(c => c.name).Select(c => c.data).ToArray();

			Log.Info($"BernieSound: {loaded.Count} clips in {groups.Count} groups: {string.Join(", ", groups.Keys)}");

			if (BernieAudioEngine.Start())
			{
				var go = new GameObject("BernieSoundUpdater");
				GameObject.DontDestroyOnLoad(go);
				go.AddComponent<Updater>();
			}
		}

		/// <summary>
		/// Strips a trailing underscore-plus-integer suffix: "sfx_mitten_2" gives "sfx_mitten",
		/// while "sfx_mitten" keeps its full name because "mitten" is not a number; an underscore
		/// at index 0 is never split off.
		/// </summary>
		private static string GroupKey(string clipName)
		{
			var i = clipName.LastIndexOf('_');
			return i > 0 && int.TryParse(clipName.Substring(i + 1), out _) ? clipName.Substring(0, i) : clipName;
		}

		/// <summary>
		/// Reads a console variable as a percentage and returns it as a fraction, e.g. "80" gives
		/// 0.8; with no console, no such variable or an unparsable value it returns 1.
		/// </summary>
		private static float ConVar(string name)
		{
			var cv = RoR2.Console.instance ? RoR2.Console.instance.FindConVar(name) : null;
			return cv != null && float.TryParse(cv.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v / 100f : 1f;
		}

		public static bool Has(string key) => groups.ContainsKey(key);

		/// <summary>Play one random variant of a sound group. Pass <paramref name="follow"/> for a collider/model, else use <paramref name="position"/>.</summary>
		public static BernieAudioEngine.Voice Play(string key, Vector3 position, Transform follow = null, bool voice = false, float volume = 1f, bool loop = false)
		{
			if (!groups.TryGetValue(key, out var variants) || variants.Length == 0) return null;

			var pick = UnityEngine.Random.Range(0, variants.Length);
			// A roll that repeats the last pick steps to the next index and wraps: with 3 variants
			// and last pick 2, a roll of 2 becomes 0.
			if (variants.Length > 1 && lastPick.TryGetValue(key, out var last) && last == pick)
				pick = (pick + 1) % variants.Length;
			lastPick[key] = pick;

			var sfxGain = voice ? BernieConfig.voiceVolume.Value : BernieConfig.sfxVolume.Value;
			// Gain is the caller's volume times the voice or effects config slider times a fixed
			// 0.7; Spatialize multiplies in master volume and distance.
			var t = new Tracked { follow = follow, pos = position, gain = volume * sfxGain * 0.7f, voiceLine = voice };
			Spatialize(t, out var left, out var right);
			t.voice = BernieAudioEngine.Play(variants[pick], left, right, loop);
			// If the engine hands back no voice, nothing is tracked and the caller gets null.
			if (t.voice == null) return null;
			lock (tracked) tracked.Add(t);
			return t.voice;
		}

		public static BernieAudioEngine.Voice Play(string key, GameObject at, bool voice = false, float volume = 1f, bool loop = false)
			=> at ? Play(key, at.transform.position, at.transform, voice, volume, loop) : null;

		/// <summary>
		/// Only sets the flag; Updater drops the entry on its next frame.
		/// </summary>
		public static void Stop(BernieAudioEngine.Voice v) { if (v != null) v.stopped = true; }

		private class Tracked
		{
			public BernieAudioEngine.Voice voice;
			public Transform follow;
			public Vector3 pos;
			public float gain;
			public bool voiceLine;
		}

		/// <summary>
		/// Final gain is stored gain × master × sfx console fractions × distance fade; with no
		/// camera the fade is 1 and the pan is 0.
		/// </summary>
		private static void Spatialize(Tracked t, out float left, out float right)
		{
			var master = ConVar("volume_master") * ConVar("volume_sfx");
			var pos = t.follow ? t.follow.position : t.pos;
			Camera cam = null;
			if (CameraRigController.readOnlyInstancesList.Count > 0)
				cam = CameraRigController.readOnlyInstancesList[0].sceneCam;
			if (!cam) cam = Camera.main;

			var att = 1f;
			var pan = 0f;
			if (cam)
			{
				var rel = pos - cam.transform.position;
				var dist = rel.magnitude;
				var near = t.voiceLine ? 25f : 15f;
				var far = t.voiceLine ? 160f : 110f;
				// Fade is linear between near and far, e.g. an effect at 62.5 units gets 1 −
				// (62.5−15)/(110−15) = 0.5; voice lines start fading later and reach farther.
				att = 1f - Mathf.Clamp01((dist - near) / (far - near));
				// Pan is the direction's component along the camera's right axis, scaled to at
				// most ±0.6 so neither channel goes fully silent.
				if (dist > 0.01f) pan = Mathf.Clamp(Vector3.Dot(rel / dist, cam.transform.right), -1f, 1f) * 0.6f;
			}

			var sampleGain = t.gain * master * att;
			// Equal-power panning: pan 0 gives both sides √0.5 ≈ 0.71 of sampleGain, while pan 0.6
			// gives left √0.2 ≈ 0.45 and right √0.8 ≈ 0.89.
			left = sampleGain * Mathf.Sqrt(0.5f * (1f - pan));
			right = sampleGain * Mathf.Sqrt(0.5f * (1f + pan));
		}

		// Called on the game's main thread each frame; recompute pan/volume for live sounds.
		private class Updater : MonoBehaviour
		{
			private void Update()
			{
				lock (tracked)
				{
					// Walks backwards so RemoveAt does not skip the entry after a removed one.
					for (var i = tracked.Count - 1; i >= 0; i--)
					{
						var t = tracked[i];
						if (t.voice.stopped) { tracked.RemoveAt(i); continue; }
						// A destroyed follow target tests false but is not a true null reference;
						// clearing it leaves the sound at the last position copied below.
						if (!t.follow && !ReferenceEquals(t.follow, null)) t.follow = null;
						else if (t.follow) t.pos = t.follow.position;
						Spatialize(t, out var l, out var r);
						t.voice.left = l;
						t.voice.right = r;
					}
				}
			}
		}
	}
}
