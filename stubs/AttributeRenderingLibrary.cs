/*
 * Small working replacement of the AttributeRenderingLibrary mod, which no registry serves: an
 * item's attribute variant rules (groups of states, skip and allowed combinations), its shapes
 * and textures by variant, and Variants, which reads a stack's "types" tree to pick the entry for
 * its variant and fill "{code}" placeholders in asset paths with the stack's values.
 */
using System.Text.RegularExpressions;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.ServerMods;

namespace Vintagestory.ServerMods
{
    /// <summary>A variant group of the game: an attribute code and the states it may hold.</summary>
    public sealed record AttributeVariantGroup(string Code, string[] States);
}

namespace AttributeRenderingLibrary
{
    public class CollectibleBehaviorGenerateCreativeStacks : CollectibleBehavior
    {
        public List<AttributeVariantGroup> AttributeVariantGroups { get; set; }
        public List<string> SkipCombinations { get; set; }
        public List<string> AllowedCombinations { get; set; }
    }

    public interface IShapeTexturesFromAttributes
    {
        Dictionary<string, CompositeShape> shapeByType { get; }
        Dictionary<string, Dictionary<string, CompositeTexture>> texturesByType { get; }
    }

    public class CollectibleBehaviorShapeTexturesFromAttributes : CollectibleBehavior, IShapeTexturesFromAttributes
    {
        public Dictionary<string, CompositeShape> shapeByType { get; set; } = [];
        public Dictionary<string, Dictionary<string, CompositeTexture>> texturesByType { get; set; } = [];
    }

    public sealed class Variants(ITreeAttribute types)
    {
        public static Variants FromStack(ItemStack stack) => new(stack.Attributes["types"] as ITreeAttribute ?? new TreeAttribute());

        /// <summary>
        /// Takes the first entry whose key is "*" or whose "code-value" terms, joined by "::", all
        /// hold for the stack.
        /// </summary>
        public bool FindByVariant<T>(Dictionary<string, T> byType, out T value)
        {
            foreach (var (key, entry) in byType)
                if (key == "*" || key.Split("::").All(term => term.IndexOf('-') is > 0 and var i && types.GetString(term[..i]) == term[(i + 1)..]))
                {
                    value = entry;
                    return true;
                }
            value = default;
            return false;
        }

        public CompositeShape ReplacePlaceholders(CompositeShape shape)
        {
            shape.Base = Fill(shape.Base);
            foreach (var nested in (shape.Overlays ?? []).Concat(shape.Alternates ?? [])) ReplacePlaceholders(nested);
            return shape;
        }

        public CompositeTexture ReplacePlaceholders(CompositeTexture texture)
        {
            texture.Base = Fill(texture.Base);
            foreach (var overlay in texture.BlendedOverlays ?? []) overlay.Base = Fill(overlay.Base);
            foreach (var nested in (texture.Alternates ?? []).Concat(texture.Tiles ?? [])) ReplacePlaceholders(nested);
            return texture;
        }

        /// <summary>A placeholder with no value stays, so the caller sees the brace.</summary>
        private AssetLocation Fill(AssetLocation location) => location is null ? null
            : new(location.Domain, Regex.Replace(location.Path, @"\{(\w+)\}", m => types.GetString(m.Groups[1].Value) ?? m.Value));
    }
}
