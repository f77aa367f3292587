/*
 * Reads a recording report text file and cuts its track listing section into one text block per
 * track, then builds a Track from each block. Only lines between the track listing heading and the
 * markers heading are kept, and blank lines are dropped. Each line starting with "TRACK NAME:"
 * begins a new block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace LORVIVIO.Text.Model
{
    public class TrackListings
    {
        #region Fields
        /// <summary>
        /// Each load appends to this list and nothing clears it, so loading twice repeats tracks.
        /// </summary>
        private List<Track> _tracks;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="TrackListings"/> class.
        /// </summary>
        public TrackListings()
        {
            _tracks = new List<Track>();
        }
        #endregion // Constructor(s)

        #region Properties
        public ReadOnlyCollection<Track> Tracks
        {
            // Each call wraps the live list in a new read-only view.
            get { return new ReadOnlyCollection<Track>(_tracks); }
        }
        #endregion // Properties

        #region Methods
        public void LoadRecordingFile(String fullPath)
        {
            List<String> listings = new List<String>();
            using (StreamReader sr = new StreamReader(fullPath))
            {
                StringBuilder trackListing = null;
                Boolean hitTrackListing = false;

                String line = null;
                while ((line = sr.ReadLine()) != null)
                {
                    if (String.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    // Markers come after the track listing (of which we don't care about).
                    if (String.Equals(line, "M A R K E R S  L I S T I N G"))
                    {
                        // If this heading comes before the track heading, no tracks are read.
                        break;
                    }

                    // The headings must match the whole line exactly, including case and double
                    // spaces.
                    if (String.Equals(line, "T R A C K  L I S T I N G"))
                    {
                        hitTrackListing = true;
                        continue;
                    }

                    if (hitTrackListing)
                    {
                        if (line.StartsWith("TRACK NAME:"))
                        {
                            if (null != trackListing)
                            {
                                listings.Add(trackListing.ToString());
                                // ToString copies the text before Clear lets the builder be reused
                                // for the next track.
                                trackListing.Clear();
                            }
                        }
                        // Lines after the heading but before the first "TRACK NAME:" go into the
                        // first block.
                        if (null == trackListing)
                        {
                            trackListing = new StringBuilder();
                        }
                        trackListing.AppendLine(line);
                    }
                }

                // The last block is not followed by another "TRACK NAME:" line, so it is added
                // here.
                if (null != trackListing)
                {
                    listings.Add(trackListing.ToString());
                }
            }

            foreach (var listing in listings)
            {
                _tracks.Add(new Track(listing));
            }
        }
        #endregion Methods
    } // TrackListings
} // LORVIVIO.Text.Model namespace
