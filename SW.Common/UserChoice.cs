/*
 * Answers to a question; yesOption and noOption equal Yes and No.
 */
namespace SW.Common
{
    public enum UserChoice
    {
        Yes,
        No,
        Cancel,
        Retry,
        yesOption = Yes,
        noOption = No
    }
}
