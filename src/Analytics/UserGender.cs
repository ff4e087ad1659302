namespace Analytics
{
    /// <summary>
    /// User gender.
    /// </summary>
    public enum UserGender
    {
        None,
        Male,
        Female
    }
}
