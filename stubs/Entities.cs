/*
 * Stand-in for the game's entities (Vintagestory.API.Common.Entities) and the armor stand with its
 * attachable inventory (Vintagestory.GameContent): positions, behaviors, and one slot for each
 * attachment point name.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities
{
    public class Entity
    {
        public bool Alive { get; set; } = true;
        public EntityPos Pos { get; } = new();
        public List<EntityBehavior> Behaviors { get; } = [];
        public T GetBehavior<T>() where T : EntityBehavior => Behaviors.OfType<T>().FirstOrDefault();
    }

    public sealed class EntityPos
    {
        public double X, Y, Z;
        public BlockPos AsBlockPos => new((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z));
    }

    public abstract class EntityBehavior(Entity entity)
    {
        public Entity entity = entity;
    }
}

namespace Vintagestory.GameContent
{
    public class EntityArmorStand : Entity
    {
        /// <summary>Counts shape refreshes; the stand-in draws nothing.</summary>
        public int ShapeVersion { get; private set; }
        public void MarkShapeModified() => ShapeVersion++;
    }

    public class EntityBehaviorAttachable(Entity entity, params string[] attachmentPoints) : EntityBehavior(entity)
    {
        private readonly Dictionary<string, ItemSlot> slotsByAP = attachmentPoints.ToDictionary(name => name, _ => new ItemSlot());
        public ItemSlot GetSlotConfigFromAPName(string apName) => slotsByAP.GetValueOrDefault(apName);
        /// <summary>Writes each slot's item code, as the game writes the inventory to send it on.</summary>
        public virtual byte[] ToBytes(bool forClient) =>
            Encoding.UTF8.GetBytes(string.Join("\n", slotsByAP.Select(pair => $"{pair.Key}={pair.Value.Itemstack?.Collectible.Code}")));
    }
}
