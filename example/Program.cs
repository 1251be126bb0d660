// The host's part of the game, and no more: loads the plugin as BepInEx would, shows what the
// character select screen would, starts a run with Bernie as the first local player, then plays
// typed commands, one a line, in real time (see README).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using RoR2;
using Stubs;
using UnityEngine;

static class Program
{
	static CharacterBody player;

	static void Main()
	{
		// Boot loads the plugin's content packs, which Survivors reads; First throws if no
		// survivor was registered.
		Game.Boot(Path.Combine(AppContext.BaseDirectory, "BernieMod.dll"));
		var survivor = Game.Survivors.First();
		ShowCharacterSelect(survivor);
		Game.StartRun();
		player = Game.SpawnPlayer(survivor, Vector3.zero);
		string line;
		while ((line = System.Console.ReadLine()) != null)
		{
			if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
			// A null separator splits on any run of whitespace; the whole trimmed line still goes
			// along for commands sent to the game console.
			try { Run(line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries), line.Trim()); }
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
			{
				// Too few words, a bad number, or an unknown button, key, buff or character lands
				// here, and reading goes on; any other exception ends the program.
				System.Console.WriteLine($"? {line.Trim()}: {e.Message}");
			}
		}
		System.Console.WriteLine("end of input: quitting");
		Application.Quit();
	}

	static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	static void Run(string[] w, string line)
	{
		switch (w[0])
		{
			case "spawn":
				// Flags are whole words anywhere in the line: "spawn LemurianMaster 4 0 ally
				// elite" puts an elite on the player's team, and without "ally" the team is
				// Monster.
				var team = w.Contains("ally") ? TeamIndex.Player : TeamIndex.Monster;
				if (!Game.Spawn(w[1], new Vector3(F(w[2]), 0f, F(w[3])), team, w.Contains("elite"), w.Contains("boss")))
					System.Console.WriteLine("? no master named " + w[1]);
				break;
			case "aim":
				// The numbers are a world point, but the input bank wants a direction from the aim
				// origin, so the origin is subtracted; the result is not normalized.
				player.inputBank.aimDirection = new Vector3(F(w[1]), F(w[2]), F(w[3])) - player.inputBank.aimOrigin;
				break;
			case "move":
				// Normalized so only the direction counts: "move 3 4" and "move 0.3 0.4" both give
				// (0.6, 0, 0.8).
				player.inputBank.moveVector = new Vector3(F(w[1]), 0f, F(w[2])).normalized;
				break;
			case "press":
			case "hold":
			case "release":
				if (!Game.Buttons.Contains(w[1])) throw new ArgumentException("buttons: " + string.Join(", ", Game.Buttons));
				// A tap lasts one fixed step; hold and release set the held state, which stays
				// until changed.
				if (w[0] == "press") Game.Tap(player, w[1]); else Game.Hold(player, w[1], w[0] == "hold");
				break;
			case "key":
				Input.PressKey(Enum.Parse<KeyCode>(w[1], true));
				Wait(Engine.FrameTime);
				break;
			case "buff":
				var buff = Game.FindBuff(w[2]) ?? throw new ArgumentException("no buff named " + w[2]);
				Find(w[1]).AddTimedBuff(buff, F(w[3]));
				break;
			case "wait":
				Wait(F(w[1]));
				break;
			case "status":
				Status();
				break;
			default:
				// Anything else goes to the game's console as typed, sent as the NetworkUser that
				// SpawnPlayer created.
				RoR2.Console.instance.SubmitCmd(NetworkUser.readOnlyLocalPlayersList[0], line);
				break;
		}
	}

	/// <summary>"player", a number from status, or a body's name.</summary>
	static CharacterBody Find(string who)
	{
		var bodies = Bodies();
		if (who == "player") return player;
		if (int.TryParse(who, out var i)) return bodies[i];
		// Names ignore case, and the first body wins when several share one.
		return bodies.FirstOrDefault(b => string.Equals(b.name, who, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("no character " + who);
	}

	/// <summary>
	/// Where(b =&gt; b) drops bodies whose objects were destroyed, through Unity's bool conversion.
	/// </summary>
	static CharacterBody[] Bodies() => Engine.Behaviours.OfType<CharacterBody>().Where(b => b).ToArray();

	/// <summary>Runs the frame loop in real time: 60 frames a second.</summary>
	static void Wait(float seconds)
	{
		var clock = Stopwatch.StartNew();
		// The number of frames run is seconds over FrameTime, rounded, and at least one: at 60 a
		// second, "wait 0.5" runs 30 frames and "wait 0" runs one.
		for (int i = 1; i <= Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime)); i++)
		{
			Engine.Frame();
			// Frame i is due i frame times after the start, so slow frames are caught up by
			// skipping sleeps: frame 3 is due at 50 ms, so at 40 ms elapsed it sleeps 10.
			var ahead = i * Engine.FrameTime * 1000 - clock.ElapsedMilliseconds;
			if (ahead > 0) Thread.Sleep((int)ahead);
		}
	}

	static void Status()
	{
		var bodies = Bodies();
		for (int i = 0; i < bodies.Length; i++)
		{
			var b = bodies[i];
			var buffs = string.Join(", ", b.timedBuffs.Select(t => $"{t.buff.name} {t.timer:0.0}s"));
			var machines = string.Join(", ", b.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name}"));
			System.Console.WriteLine($"  {i} {b.name} team={b.teamComponent.teamIndex} pos={b.transform.position} health={b.healthComponent.health:0.#}/{b.maxHealth:0.#} " +
				$"armor={b.armor:0.#} attackSpeed={b.attackSpeed:0.##} moveSpeed={b.moveSpeed:0.##} money={(b.master ? b.master.money : 0)} buffs=[{buffs}] states=[{machines}]");
		}
	}

	static void ShowCharacterSelect(SurvivorDef survivor)
	{
		// Instantiated only to count its meshes, inactive ones included; it is destroyed once the
		// screen is printed.
		var display = UnityEngine.Object.Instantiate(survivor.displayPrefab);
		var body = survivor.bodyPrefab.GetComponent<CharacterBody>();
		System.Console.WriteLine($"== Character select: {display.name} ({display.GetComponentsInChildren<MeshRenderer>(true).Length} meshes)");
		System.Console.WriteLine($"{Language.GetString(survivor.displayNameToken)}, {Language.GetString(body.subtitleNameToken)}");
		System.Console.WriteLine(Language.GetString(survivor.descriptionToken));
		var skills = body.GetComponent<SkillLocator>();
		System.Console.WriteLine($"* {Language.GetString(skills.passiveSkill.skillNameToken)}: {Language.GetString(skills.passiveSkill.skillDescriptionToken)}");
		foreach (var skill in new[] { skills.primary, skills.secondary, skills.utility, skills.special })
		{
			var def = skill.skillFamily.defaultSkillDef;
			System.Console.WriteLine($"* {Language.GetString(def.skillNameToken)}: {Language.GetString(def.skillDescriptionToken)}");
			foreach (var keyword in def.keywordTokens) System.Console.WriteLine("    " + Language.GetString(keyword));
		}
		UnityEngine.Object.Destroy(display);
		System.Console.WriteLine("==");
	}
}
