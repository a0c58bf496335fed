/*
 * Marker entities written into level files. Constructing one may raise LevelFile.EOFReached, which
 * tells the version 2 and 3 loaders to stop, and the marker then removes itself.
 */
using System.Collections.Generic;

namespace TE
{
    [Editable("EndOfFileEntity")]
    public class EndOfFileEntity : Entity
    {
        public EndOfFileEntity()
            : base(false)
        {
            if (!Globals.inEditor || Globals.playingInEditor)
            {
                LevelFile.EOFReached = true;
            }

            // Removal runs in every case, so the marker never stays in the world.
            this.Remove();
        }
    }

    [Editable("EndOfFileWorldRegionEntity")]
    public class EndOfFileWorldRegionEntity : Entity
    {
        public EndOfFileWorldRegionEntity()
            : base(false)
        {
            if (WorldManager.IsCurrentlyInitializing || MapRoom.IsInitializing)
            {
                LevelFile.EOFReached = true;
            }

            this.Remove();
        }
    }
}
