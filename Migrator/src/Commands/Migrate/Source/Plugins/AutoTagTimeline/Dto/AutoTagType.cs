/*
 * Three kinds numbered 0 to 2 by position; Regular is the default.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public enum AutoTagType
    {
        Regular,
        Absorb,
        Append
    }
}
