/*
 * Each StartSound call creates its own MediaPlayer and keeps it in mPlayers until the sound ends
 * or fails, when Drop closes it and removes it. StopAllSounds stops and closes every player still
 * held, then empties the list.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace OrcConquestLib
{
    /// <summary>
    /// Plays the game's sounds by name, from Sounds/name.wav beside the program. Sounds may
    /// overlap: each gets its own player, which is dropped when the sound ends.
    /// </summary>
    public class SoundManager
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public const string SoundFolder = "Sounds";

        private readonly List<MediaPlayer> mPlayers;

        public SoundManager()
        {
            mPlayers = new List<MediaPlayer>();
        }

        /// <summary>
        /// The path is built on the program's base directory, so the name "boom" gives
        /// BaseDirectory\Sounds\boom.wav.
        /// </summary>
        public static Uri GetSoundUri(string aName)
        {
            return new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SoundFolder, aName + ".wav"));
        }

        public void StartSound(string aName)
        {
            logger.Info("StartSound: " + aName);
            MediaPlayer player = new MediaPlayer();
            // Both handlers call Drop, so a player leaves mPlayers whether its sound finishes or
            // fails.
            player.MediaEnded += (s, e) => Drop(player);
            player.MediaFailed += (s, e) =>
            {
                logger.Warn("StartSound: cannot play '" + aName + "': " + e.ErrorException?.Message);
                Drop(player);
            };
            mPlayers.Add(player);
            player.Open(GetSoundUri(aName));
            player.Play();
        }

        public void StopAllSounds()
        {
            foreach (MediaPlayer player in mPlayers)
            {
                player.Stop();
                player.Close();
            }
            // The list is cleared after the loop, because removing players inside the foreach
            // would break its enumeration.
            mPlayers.Clear();
        }

        private void Drop(MediaPlayer aPlayer)
        {
            aPlayer.Close();
            mPlayers.Remove(aPlayer);
        }
    }
}
