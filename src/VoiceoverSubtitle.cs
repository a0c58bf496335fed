/*
 * Parses a translated voiceover string into a linked, time-ordered list of subtitles.
 * VoiceoverSubtitleManager.Get fetches the text by key, reads announcement flags from its first
 * character, splits the rest into alternating time and text fields and builds a Subtitle for each
 * pair. Subtitles.AddSub appends each one and links it through Next, and GetAt walks that list to
 * find the subtitle showing at a given time.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using AdvanceMath;

#endregion

namespace TE
{
    public class Subtitles
    {
        public readonly bool IsAnnouncement;
        public readonly bool IsAnnouncementPlayEndWalkieTalkieFx;

        /// <summary>
        /// Kept in insertion order; AddSub links each entry to the next, and GetAt relies on those
        /// links.
        /// </summary>
        List<Subtitle> subtitles = new List<Subtitle>();
        public Subtitles(bool isAnnouncement, bool isAnnouncementPlayEndWalkieTalkieFx)
        {
            this.IsAnnouncement = isAnnouncement;
            this.IsAnnouncementPlayEndWalkieTalkieFx = isAnnouncementPlayEndWalkieTalkieFx;
        }
        public void AddSub(Subtitle sub)
        {
            if (this.subtitles.Count > 0)
            {
                Subtitle lastSub = this.subtitles[this.subtitles.Count - 1];
                // Out-of-order input only logs a warning; the subtitle is still appended and
                // linked.
                if (lastSub.Time > sub.Time)
                {
                    Log.Write("Each subtitle should be added to Subtitles in time-based order.", DebugLevel.Warning);
                }

                lastSub.Next = sub;
            }
            this.subtitles.Add(sub);
        }
        public Subtitle GetFirst()
        {
            return this.subtitles.Count > 0 ? this.subtitles[0] : null;
        }
        /// <summary>
        /// Returns the first subtitle whose successor starts after time, or the last one when none
        /// does; null only for an empty list. Example: starts at 0, 2 and 5; time 3 gives the one
        /// at 2, time 7 the one at 5, and time -1 the one at 0.
        /// </summary>
        public Subtitle GetAt(float time)
        {
            Subtitle result = null;
            foreach (Subtitle curSub in this.subtitles)
            {
                if (curSub.Next != null)
                {
                    if (time < curSub.Next.Time)
                    {
                        result = curSub;
                        break;
                    }
                    continue;
                }
                else
                {
                    result = curSub;
                    break;
                }
            }
            return result;
        }
    }
    public class Subtitle
    {
        #region Instance Fields
        public readonly float Time;
        public readonly string Text;
        public readonly bool IsAnnouncementEnd;
        public readonly bool IsSpatial;
        public readonly Vector3D SpatialLocation;
        public readonly bool IsScreenShaked;


        #region Internal Fields
        #endregion
        #endregion

        #region Constructors
        internal Subtitle(float time, string text, bool isAnnouncementEnd, bool isSpatial, Vector3D spatialLocation, bool isScreenShaked)
        {
            this.Time = time;
            this.Text = text;

            this.IsAnnouncementEnd = isAnnouncementEnd;
            this.IsSpatial = isSpatial;
            this.SpatialLocation = spatialLocation;
            this.IsScreenShaked = isScreenShaked;
        }
        #endregion

        #region Instance Properties

        #region Public Properties
        /// <summary>
        /// Only code in the same assembly can set this; AddSub assigns it when a later subtitle is
        /// appended.
        /// </summary>
        public Subtitle Next { get; internal set; }
        #endregion

        #region Internal Properties
        #endregion

        #region Private Properties
        #endregion
        #endregion
    }
    public static class VoiceoverSubtitleManager
    {
        static readonly string[] separators = new string[] { "\\\\" };
        const char CHAR_ANNOUNCEMENT_STARTS_WITH = '!';
        const char CHAR_ANNOUNCEMENT_PLAY_END_WALKIE_TALKIE_FX = '?';
        const char CHAR_ANNOUNCEMENT_END = '#';
        const char CHAR_SPATIAL = '@';
        const char CHAR_SCREENSHAKE = '+';
        public static void Init()
        {

        }
        public static Subtitles Get(string key)
        {
            Subtitles subs = null;
            try
            {
                string str = TranslationManager.Get(key);

                // A leading '?' marks an announcement that also plays the ending walkie-talkie
                // effect, and a leading '!' marks a plain announcement; either character is
                // removed before splitting.
                bool announcementPlayEndWalkieTalkieFx = str.Length > 0 && str[0] == CHAR_ANNOUNCEMENT_PLAY_END_WALKIE_TALKIE_FX;
                bool isAnnouncement = (announcementPlayEndWalkieTalkieFx || (str.Length > 0 && str[0] == CHAR_ANNOUNCEMENT_STARTS_WITH));
                subs = new Subtitles(isAnnouncement, announcementPlayEndWalkieTalkieFx);
                if (isAnnouncement || announcementPlayEndWalkieTalkieFx)
                {
                    str = str.Substring(1);
                }
                string[] splittedValues = str.Split(separators, StringSplitOptions.None);

                bool nextIsTime = true;
                float time = 0;
                bool thisIsAnnouncementEnd = false;
                bool isSpatial = false;
                Vector3D spatialLocation = Vector3D.Zero;
                // Field zero, anything before the first two-backslash separator, is skipped, and
                // the rest alternate time then text. Example: \\1.5\\Hi splits into "", "1.5" and
                // "Hi", giving one subtitle at 1.5 seconds.
                for (int i = 1; i < splittedValues.Length; i++)
                {
                    string curValue = splittedValues[i];
                    if (nextIsTime)
                    {
                        // The time is held until the next text field builds the subtitle; a
                        // trailing time with no text after it adds nothing.
                        time = ValueTypeStringConverter.Float(curValue);
                    }
                    else
                    {
                        //get announcement end
                        bool thisIsAnnouncementEndThisTime = (isAnnouncement && !thisIsAnnouncementEnd && curValue.Length > 0 && curValue[0] == CHAR_ANNOUNCEMENT_END);
                        // Only the first text in an announcement that starts with '#' counts; the
                        // character is stripped and that subtitle is marked as the announcement
                        // end.
                        if (thisIsAnnouncementEndThisTime)
                        {
                            thisIsAnnouncementEnd = true;
                            curValue = curValue.Substring(1);
                        }

                        //get spatials
                        int indexOfSpatialsSeperator = curValue.IndexOf(CHAR_SPATIAL);
                        if (indexOfSpatialsSeperator > -1)
                        {
                            // A location sits between two '@' characters and is parsed as a
                            // Vector3D array whose first element is used; the text keeps only what
                            // follows the closing '@', and a lone '@' leaves the text unchanged.
                            int spatialEndIndex = curValue.IndexOf(CHAR_SPATIAL, indexOfSpatialsSeperator + 1);
                            if (spatialEndIndex > -1)
                            {
                                string spatialValueStr = curValue.Substring(indexOfSpatialsSeperator + 1, (spatialEndIndex - indexOfSpatialsSeperator) - 1);
                                object spatialValue = SerializationManager.ParseToType(typeof(Vector3D[]), spatialValueStr);
                                spatialLocation = ((Vector3D[])spatialValue)[0];
                                isSpatial = true;

                                curValue = curValue.Substring(spatialEndIndex + 1);

                            }
                        }

                        //get screenshake
                        int indexOfScreenshakeSeperator = curValue.IndexOf(CHAR_SCREENSHAKE);
                        // A '+' anywhere flags screen shake, and only the text after the first '+'
                        // is kept.
                        bool isScreenShaked = indexOfScreenshakeSeperator > -1;
                        if (isScreenShaked)
                        {
                            curValue = curValue.Substring(indexOfScreenshakeSeperator + 1);
                        }

                        //finally add the subtitle
                        subs.AddSub(new Subtitle(time, curValue, thisIsAnnouncementEnd, isSpatial, spatialLocation, isScreenShaked));
                    }

                    nextIsTime = !nextIsTime;
                }
            }
            catch (Exception e)
            {
                // Any failure logs the key and returns the subtitles added so far, or an empty
                // non-announcement Subtitles if none had been created.
                e.Handle();
                Log.Write("Error parsing subtitle with key " + key + ".");
                if (subs == null)
                {
                    subs = new Subtitles(false, false);
                }
            }
            return subs;
        }
    }

}
