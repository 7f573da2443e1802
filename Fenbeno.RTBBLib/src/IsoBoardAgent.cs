// File: dotnetwrapper_i3c/IsoBoardAgent.cs
using System;
using System.Collections.Generic;

namespace Fenbeno.RTBBLib
{
    public class IsoBoardAgent : System.Collections.IEnumerable
    {
        private readonly IsoEnumerator enumerator;
        /// <summary>
        /// Holds one slot per enumerated board; a slot stays null until that board is connected,
        /// and a failed connection also leaves null.
        /// </summary>
        private List<IsoBoard> connectedBoards = new List<IsoBoard>();

        internal IsoBoardAgent(IsoEnumerator enumerator)
        {
            this.enumerator = enumerator;
            // Pre-fills the list with nulls so the indexer can test and assign each slot by
            // position without growing the list.
            for (int i = 0; i < enumerator.wrapperEnumerator.Count; ++i)
            {
                connectedBoards.Add(null);
            }
        }

        /// <summary>
        /// Get an isoboard that is connected and managing one device.
        /// Example: myIsoboard = Isoboards[0];
        /// </summary>
        /// <param name="index">Index number of the device.</param>
        /// <returns>The connected isoboard.</returns>
        public IsoBoard this[int index]
        {
            get
            {
                // An index at or past Count yields null rather than an exception.
                if (index >= Count)
                    return null;

                // Connects on first access and reuses the cached board afterwards; if ConnectTo
                // returned null, the next access tries again.
                if (connectedBoards[index] == null)
                    connectedBoards[index] = enumerator.ConnectTo(index);

                return connectedBoards[index];
            }
        }

        public int Count
        {
            get { return enumerator.wrapperEnumerator.Count; }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<IsoBoard> GetEnumerator()
        {
            // Enumerating reconnects every slot and replaces any cached board, so boards already
            // handed out by the indexer are no longer the ones stored.
            for (int index = 0; index < connectedBoards.Count; ++index)
            {
                connectedBoards[index] = enumerator.ConnectTo(index);
            }
            return connectedBoards.GetEnumerator();
        }
    }
}
