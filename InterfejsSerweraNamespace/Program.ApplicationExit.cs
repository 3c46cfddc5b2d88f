/*
 * Empty handler that Main subscribes to the application exit event.
 */
using System;

namespace InterfejsSerweraNamespace
{
    static partial class Program
    {
        static void Application_ApplicationExit(object sender, EventArgs e)
        {
        }
    }
}
