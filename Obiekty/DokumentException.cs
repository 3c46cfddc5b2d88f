/*
 * Exception subclass with no members of its own beyond a default constructor and a message
 * constructor.
 */
using System;

namespace Obiekty
{
    public class DokumentException : Exception
    {
        public DokumentException()
            : base()
        {
        }
        public DokumentException(String message)
            : base(message)
        {
        }
    }

}
