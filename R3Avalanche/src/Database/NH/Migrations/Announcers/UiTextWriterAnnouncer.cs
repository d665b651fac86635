/*
 * Sends FluentMigrator headings, plain writes, statements and emphasized messages unchanged to the
 * single string callback given to the constructor, and drops elapsed-time reports.
 */
using System;
using FluentMigrator.Runner.Announcers;

namespace R3.Avalanche.Database.NH.Migrations.Announcers
{
    public class UiTextWriterAnnouncer : TextWriterAnnouncer
    {
        private readonly Action<string> _write;

        public UiTextWriterAnnouncer(Action<string> write) : base(write)
        {
            _write = write;
        }

        public override void Heading(string message)
        {
            _write(message);
        }

        public override void Write(string message, bool escaped)
        {
            _write(message);
        }

        public override void Say(string message)
        {
            _write(message);
        }

        public override void Emphasize(string message)
        {
            _write(message);
        }

        /// <summary>
        /// Left empty so that timing reports produce no output at all.
        /// </summary>
        public override void ElapsedTime(TimeSpan timeSpan)
        {
        }
    }
}
