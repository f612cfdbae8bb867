/*
 * Maps a numeric error code to display text: the int is cast to ErrorCode and each handled code
 * selects a text tag that ExternalFilesManager resolves.
 */
using dradelin.Core;
using dradelin.Game.ExternalFiles;


public class Errors
{
    public enum ErrorCode 
    {
        MongoSaveFailed = 1,
        FriendSelfInvitation = 2,
        FriendAlreadyInvited = 3,
        FriendAlreadyFriend = 4,
        FriendUserNotFound = 5,
        CharacterForbidden = 6,
        CharacterNameError = 7,
    };


    public static string GetError(int errorCode)
    {
        // Casting never throws, since any int is a valid enum value, so unknown numbers simply
        // reach default.
        switch((ErrorCode)errorCode)
        {
            case ErrorCode.MongoSaveFailed:
                return ExternalFilesManager.FindTextFromTag("MAIN_MENU_FRIENDLIST_ERRORSERVER");

            case ErrorCode.FriendSelfInvitation:
                return ExternalFilesManager.FindTextFromTag("MAIN_MENU_FRIENDLIST_OWNER");

            case ErrorCode.FriendAlreadyInvited:
                return ExternalFilesManager.FindTextFromTag("MAIN_MENU_FRIENDLIST_ALREADYSENT");

            case ErrorCode.FriendAlreadyFriend:
                return ExternalFilesManager.FindTextFromTag("MAIN_MENU_FRIENDLIST_ALREADYFRIEND");

            case ErrorCode.FriendUserNotFound:
                return ExternalFilesManager.FindTextFromTag("MAIN_MENU_FRIENDLIST_ADRESSNOTVALID");

            // Covers CharacterForbidden, CharacterNameError and any unlisted number such as 0.
            default:
                return ExternalFilesManager.FindTextFromTag("MAIN_MENU_UNKNOWNERROR");

        }
    }

}
