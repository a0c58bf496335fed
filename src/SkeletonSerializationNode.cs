/*
 * A plain tree node holding root, named and bone flags, a name, a Bone and an AnimationJoint, plus
 * child nodes. The child list is created with each node and has no setter, so callers fill it in
 * place rather than replace it.
 */
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    class SkeletonSerializationNode
    {
        public bool IsRoot
        {
            get;
            set;
        }


        public bool IsNamed
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }



        public bool IsBone
        {
            get;
            set;
        }

        public Bone Bone
        {
            get;
            set;
        }



        public AnimationJoint Joint
        {
            get;
            set;
        }



        public List<SkeletonSerializationNode> Children
        {
            get { return children; }
        }



        private List<SkeletonSerializationNode> children
            = new List<SkeletonSerializationNode>();
    }
}
