/*
 * A stream wrapper that also disposes registered objects together with the wrapped stream.
 */
using System;
using System.IO;

namespace ElneTia
{
    public class StreamWithLifetimeManager
        : StreamWrapper, IDisposable
    {
        public StreamWithLifetimeManager(Stream stream)
            : base(stream)
        {
        }

        private LifetimeManager _lifetimeManager = new LifetimeManager();
        public void Register(params IDisposable[] items) { _lifetimeManager.Register(items); }

        protected override void Dispose(bool disposing)
        {
            // Registered items are disposed before base disposes the wrapped stream.
            if (disposing)
                _lifetimeManager.Dispose();
            base.Dispose(disposing);
        }
    }
}
