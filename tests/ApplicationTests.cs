/*
 * Runs the web application's start and end handlers directly, with no HTTP request present. It
 * checks that the runtime reports itself started and that the server port is 8888. Afterwards it
 * restarts the runtime with shadow copying turned off, so later tests find the modules loaded.
 */
using System;
using System.Reflection;
using System.Web;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.WebUI.Listeners;
using Xunit;

namespace VALRELIO.Runtime.WebUI.Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// Looks up a non-public instance handler by name and invokes it with the application as
        /// sender and EventArgs.Empty. A misspelled name makes GetMethod return null, which fails
        /// with a NullReferenceException. An exception thrown inside the handler arrives wrapped in
        /// a TargetInvocationException.
        /// </summary>
        private static void Raise(VALRELIOWebApplication app, string handler)
        {
            typeof(VALRELIOWebApplication).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, new object[] { app, EventArgs.Empty });
        }

        [Fact]
        public void Start_HostedWithoutARequestTakesTheDefaultPort()
        {
            // With no current context the start handler sees no request, and this is the case in
            // which the assertion below expects 8888.
            HttpContext.Current = null;
            var app = new VALRELIOWebApplication(AppDomain.CurrentDomain.BaseDirectory, "/tests");
            try
            {
                Raise(app, "Application_Start");
                Assert.True(RuntimeManager.IsStarted);
                Assert.Equal(8888, VALRELIOApplicationManager.ServerPort);
            }
            finally
            {
                Raise(app, "Application_End");
                // the other tests load the modules where they are
                BusinessClassLoader.ShadowToDirectory = null;
                // ShadowToDirectory is cleared first, so this restart makes LoadModules load each
                // dll from the module folder itself rather than from a copy.
                RuntimeManager.Start();
            }
        }
    }
}
