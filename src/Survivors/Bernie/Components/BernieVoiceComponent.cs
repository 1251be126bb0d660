using UnityEngine;

namespace BernieMod.Survivors.Bernie.Components
{
	/// <summary>
	/// Bernie's voice lines, played from the body. Only one line plays at a time.
	/// </summary>
	public class BernieVoiceComponent : MonoBehaviour
	{
		private BernieAudioEngine.Voice current;
		private string pendingKey;
		private bool pendingInterrupt;
		private float pendingTimer;

		/// <summary>
		/// Plays the voice line <paramref name="key"/> after <paramref name="delay"/> seconds. With
		/// <paramref name="interrupt"/>, a line still playing is cut for it; without, the new line
		/// is skipped while another plays.
		/// </summary>
		public void Say(string key, bool interrupt, float delay)
		{
			if (delay > 0f)
			{
				pendingKey = key;
				pendingInterrupt = interrupt;
				pendingTimer = delay;
				return;
			}
			bool playing = current != null && !current.stopped;
			if (playing && !interrupt)
			{
				return;
			}
			BernieSound.Stop(current);
			current = BernieSound.Play(key, gameObject, true);
		}

		private void Update()
		{
			if (pendingKey == null)
			{
				return;
			}
			pendingTimer -= Time.deltaTime;
			if (pendingTimer <= 0f)
			{
				string key = pendingKey;
				pendingKey = null;
				Say(key, pendingInterrupt, 0f);
			}
		}
	}
}
