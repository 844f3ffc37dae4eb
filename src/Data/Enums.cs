namespace Wad.Elbert.Data
{
    /// <summary>
    /// Where an enrollment came from: the "enrollmentSource" column of "Enrollment".
    /// </summary>
    public enum EnrollmentSource
    {
        Imported = 1
    }

    /// <summary>
    /// How a question is answered: the "responseType" columns of "Challenge" and "Enrollment".
    /// </summary>
    public enum ResponseType
    {
        DynamicResponse = 1
    }
}
