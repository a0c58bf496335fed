using System.Collections.Generic;

namespace TE
{
    /// <summary>
    /// A point placed in a level that scripts find by its TargetId (node_get_x, node_get_y,
    /// node_get_z, node_get_angle).
    /// </summary>
    [Editable("TargetNode")]
    public class TargetNode : LogicEntity
    {
        [Editable("TargetId", DefaultValue = 0)]
        public int TargetId { get; set; }

        public static TargetNode GetTargetNodeFromCurrentSceneWithId(int id)
        {
            List<Entity> entities = SceneManager.CurrentScene.GetEntityList();
            for (int i = 0, length = entities.Count; i < length; i++)
            {
                TargetNode node = entities[i] as TargetNode;
                if (node != null && node.TargetId == id)
                {
                    return node;
                }
            }
            return null;
        }
    }
}
