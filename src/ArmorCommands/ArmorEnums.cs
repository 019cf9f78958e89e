/*
 * Names the armor attribute schemas (layered or three-color), the kinds of compatibility problem
 * an armor check can report, and the results of a legacy migration attempt.
 */
namespace RalvaTix.ArmorCommands
{
    public enum ArmorAttributeSchema
    {
        Layered,
        ThreeColor,
    }

    public enum ArmorCompatibilityIssue
    {
        None,
        UnsupportedArmor,
        AmbiguousArmor,
        MalformedArmorState,
        InvalidStyleOrPiece,
        InvalidCover,
        InvalidTrim,
        InvalidDecoration,
        InvalidDecorationColor,
        InvalidDecorationColorPairing,
        InvalidThreeColorValue,
        SchemaMismatch,
    }

    internal enum LegacyMigrationStatus
    {
        Unrelated,
        Migrated,
        Skipped,
    }
}
