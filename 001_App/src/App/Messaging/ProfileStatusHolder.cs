/*
 * Holds one profile status in a class, so sharers see one field.
 */
namespace App.Messaging
{
    class ProfileStatusHolder
    {
        public ProfileStatus Status;
    }
}
