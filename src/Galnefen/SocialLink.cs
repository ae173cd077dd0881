/*
 * The social pages the main menu's buttons open.
 */
namespace Galnefen
{
    public enum SocialLink { Twitter, Discord }
}
