/*
 * Empty handler that Main subscribes to the thread exit event.
 */
using System;

namespace InterfejsSerweraNamespace
{
    static partial class Program
    {
        static void Application_ThreadExit(object sender, EventArgs e)
        {
        }
    }
}
