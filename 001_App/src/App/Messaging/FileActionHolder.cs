/*
 * Holds one file action in a class, so sharers see one field.
 */
using System;

namespace App.Messaging
{
    class FileActionHolder
    {
        public FileAction Action;
    }
}
