/*
 * Holds one block-match action in a class, so sharers see one field.
 */
using System;

namespace App.Messaging
{
    class BlockMatchHolder
    {
        public QBlockMatchInfo.BlockMatchAction Action;
    }
}
