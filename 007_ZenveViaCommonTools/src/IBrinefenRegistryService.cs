using CSharpFunctionalExtensions;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// Getters and setters come in pairs for each stored value: computer uuid, uuid and migration
    /// flag. Each outcome is reported through a Result.
    /// </summary>
    public interface IBrinefenRegistryService
    {
        /// <summary>
        /// Gets the computer uuid.
        /// </summary>
        Result<string> GetComputerUuid();

        /// <summary>
        /// Sets the computer uuid.
        /// </summary>
        /// <param name="computerUuid">The computer uuid.</param>
        Result SetComputerUuid(string computerUuid);

        /// <summary>
        /// Gets the uuid.
        /// </summary>
        Result<string> GetUuid();

        /// <summary>
        /// Sets the uuid.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        Result SetUuid(string uuid);

        /// <summary>
        /// Gets the migration flag.
        /// </summary>
        Result<MigrationFlag> GetMigrationFlag();

        /// <summary>
        /// Sets the migration flag.
        /// </summary>
        /// <param name="migrationFlag">The migration flag.</param>
        Result SetMigrationFlag(MigrationFlag migrationFlag);
    }
}
