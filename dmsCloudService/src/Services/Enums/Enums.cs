namespace dmsCloudService.Services.Enums
{
    // The files name no members; one per language the unit names are kept in.
    public enum Language { English }

    public enum ErrorResponseType { Error, Warning }

    public enum ExportStatus { Started, Paused, Completed }
}
