/*
 * Plays parsed subtitle parts against Unity's clock: playback time is Time.time minus startTime,
 * so setting CurrentTime rebases startTime and restarts the scan. Awake or ParseFile fills
 * subtitleParts from SubtitleFile, then Play, Pause, Continue and Stop drive state.
 * GetCurrentSubtitles moves currentId forward through parts and returns those covering the current
 * time, relying on parts sorted by time, and IsPreviousFinished checks the part just behind that
 * index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SubtitltesTool
{
    public class SubtitlePlayer : MonoBehaviour
    {
        [SerializeField]
        protected float currentTime;
        /// <summary>
        /// Index of the next part to check; values past the last part mark that the tail was
        /// already handled.
        /// </summary>
        [SerializeField]
        protected int currentId;
        [SerializeField]
        protected bool isPlaying = false;

        [SerializeField]
        public TextAsset SubtitleFile;

        public SubtitlesParser Parser { get => parser; set => parser = value; }
        /// <summary>
        /// Setting rebases startTime so Time.time minus startTime equals the value; at Time.time
        /// 50, setting 10 gives startTime 40. currentId goes to 0 so the next scan starts from the
        /// first part.
        /// </summary>
        public float CurrentTime
        {
            get { return currentTime; }
            set
            {
                currentTime = value;
                startTime = Time.time - currentTime;
                currentId = 0;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
            set
            {
                isPlaying = value;
            }
        }

        public float startTime = 0;

        protected SubtitlePart[] subtitleParts;
        protected SubtitlesParser parser = null;

        /// <summary>
        /// Builds the default parser and parses only when no parser was set before Awake.
        /// </summary>
        public virtual void Awake()
        {
            if (parser == null)
            {
                parser = new SRTParser();
                ParseFile();
            }
        }

        /// <summary>
        /// The result is cast to SubtitlePart[], which SRTParser returns; nothing is parsed while
        /// SubtitleFile is unset.
        /// </summary>
        public virtual void ParseFile()
        {
            if (parser == null)
                parser = new SRTParser();
            if (SubtitleFile != null)
            {
                subtitleParts = (SubtitlePart[])parser.ParseFile(SubtitleFile);
            }
        }

        public void Play(float subtitleStartTime = 0)
        {
            IsPlaying = true;
            CurrentTime = subtitleStartTime;
        }

        /// <summary>
        /// Reassigning currentTime rebases the clock so playback resumes from the last computed
        /// time, rescanning from the first part.
        /// </summary>
        public void Continue()
        {
            CurrentTime = currentTime;
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
            // This sets startTime to Time.time, which the next line then zeroes.
            CurrentTime = 0;
            startTime = 0;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        /// <summary>
        /// Recomputes currentTime, skips parts ended before it, then collects consecutive parts
        /// containing it, moving currentId past each so a part comes back once per pass. With parts
        /// at 0-2 s and 3-5 s, time 1 returns the first and leaves currentId 1; time 2.5 returns
        /// empty.
        /// </summary>
        public SubtitlePart[] GetCurrentSubtitles()
        {
            try
            {

                List<SubtitlePart> output = new List<SubtitlePart>();
                currentTime = Time.time - startTime;
                // Once the tail pass below has run, later calls return an empty array.
                if (currentId > subtitleParts.Length)
                    return new SubtitlePart[0];

                // With the index exactly at the end, the last part is returned again and the index
                // moves past the end.
                if (currentId == subtitleParts.Length)
                {
                    output.Add(subtitleParts[currentId - 1]);
                    currentId++;
                    return output.ToArray();
                }

                if (currentId < subtitleParts.Length)
                {
                    while (currentId < subtitleParts.Length && subtitleParts[currentId].EndTime < currentTime)
                    {
                        currentId++;
                    }

                    // No end check here; stepping past the last part throws into the catch.
                    while (subtitleParts[currentId].EndTime >= currentTime && subtitleParts[currentId].StartTime <= currentTime)
                    {
                        output.Add(subtitleParts[currentId]);
                        currentId++;
                    }
                }
                return output.ToArray();
            }
            catch (IndexOutOfRangeException)
            {
                // An index outside the array is logged and reported as null, which
                // ShowSRTSubtitles treats as no update.
                Debug.LogWarning("SubtitlePlayer.GetCurrentSubtitles() resulted with non-existing subtitles.");
                return null;
            }
        }

        /// <summary>
        /// True when the part before currentId, or the last part once the index is past the end,
        /// ended before currentTime; false before any part was consumed.
        /// </summary>
        public virtual bool IsPreviousFinished()
        {
            if (currentId >= subtitleParts.Length)
                return subtitleParts[subtitleParts.Length - 1].EndTime < currentTime;
            if (currentId - 1 < 0)
                return false;
            return subtitleParts[currentId - 1].EndTime < currentTime;
        }
    }
}
