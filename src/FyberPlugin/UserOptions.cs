/*
 * Declares enums for user profile attributes: gender, education, ethnicity, marital status, sexual
 * orientation and connection. ToString returns these exact lowercase, underscored member names.
 * The member "other" comes first in UserEducation but last in UserGender and UserEthnicity, so its
 * numeric value differs between enums.
 */
namespace FyberPlugin
{
    public enum UserGender
    {
        male,
        female,
        other
    }

    public enum UserEducation
    {
        other,
        none,
        high_school,
        in_college,
        some_college,
        associates,
        bachelors,
        masters,
        doctorate
    }

    public enum UserEthnicity
    {
        asian,
        black,
        hispanic,
        indian,
        middle_eastern,
        native_american,
        pacific_islander,
        white,
        other
    }

    public enum UserMaritalStatus
    {
        single,
        relationship,
        married,
        divorced,
        engaged
    }

    public enum UserSexualOrientation
    {
        straight,
        bisexual,
        gay,
        unknown
    }

    public enum UserConnection
    {
        wifi,
        three_g
    }
}
