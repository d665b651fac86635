// Stand-in for NHibernate.AutoMigration's MigrationGenerator and MigrationScheme: reads the tables and columns of an
// NHibernate configuration, compares two schemes, keeps a snapshot file and writes a FluentMigrator migration for
// what a scheme adds to the snapshot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NHibernate.Cfg;

namespace NHibernate.AutoMigration
{
    /// <summary>Table name → column name → column type.</summary>
    public class MigrationScheme : SortedDictionary<string, SortedDictionary<string, string>>
    {
        public IEnumerable<string> Lines()
        {
            return this.SelectMany(table => table.Value.Select(column => table.Key + "\t" + column.Key + "\t" + column.Value));
        }
    }

    public class MigrationGenerator
    {
        public const string SnapshotFileName = "migration.snapshot";
        private readonly Encoding _encoding;
        private MigrationScheme _snapshot = new MigrationScheme();

        public MigrationGenerator(Configuration configuration, Encoding encoding)
        {
            _encoding = encoding;
            CurrentScheme = new MigrationScheme();
            foreach (var persistentClass in configuration.ClassMappings)
            {
                SortedDictionary<string, string> columns;
                if (!CurrentScheme.TryGetValue(persistentClass.Table.Name, out columns))
                    CurrentScheme[persistentClass.Table.Name] = columns = new SortedDictionary<string, string>();
                foreach (var column in persistentClass.Table.ColumnIterator)
                    columns[column.Name] = column.SqlType ?? column.Value.Type.Name;
            }
            if (File.Exists(SnapshotFileName))
                _snapshot = read(File.ReadAllLines(SnapshotFileName, encoding));
        }

        public MigrationScheme CurrentScheme { get; private set; }

        /// <summary>True when the two schemes differ.</summary>
        public bool CompareScheme(MigrationScheme previous, MigrationScheme current)
        {
            return !previous.Lines().SequenceEqual(current.Lines());
        }

        public void Snapshot()
        {
            _previous = _snapshot;
            _snapshot = CurrentScheme;
        }

        public void SaveSnapshot()
        {
            File.WriteAllLines(SnapshotFileName, _snapshot.Lines(), _encoding);
        }

        /// <summary>Writes Migration_{time}.cs with what the snapshot adds to the scheme before it.</summary>
        public void GenerateMigrationFiles()
        {
            var added = _snapshot.Lines().Except(_previous.Lines()).ToList();
            if (added.Count == 0) return;
            var version = DateTime.UtcNow.ToString("yyyyMMddHHmm");
            var code = new StringBuilder();
            code.AppendLine("using FluentMigrator;").AppendLine()
                .AppendLine("[Migration(" + version + ")]")
                .AppendLine("public class Migration_" + version + " : Migration")
                .AppendLine("{").AppendLine("    public override void Up()").AppendLine("    {");
            foreach (var table in added.Select(l => l.Split('\t')).GroupBy(l => l[0]))
            {
                code.Append(_previous.ContainsKey(table.Key) ? "        Alter.Table(\"" + table.Key + "\")" : "        Create.Table(\"" + table.Key + "\")");
                foreach (var column in table)
                    code.Append((_previous.ContainsKey(table.Key) ? ".AddColumn(\"" : ".WithColumn(\"") + column[1] + "\").AsCustom(\"" + column[2] + "\").Nullable()");
                code.AppendLine(";");
            }
            code.AppendLine("    }").AppendLine().AppendLine("    public override void Down() { }").AppendLine("}");
            File.WriteAllText("Migration_" + version + ".cs", code.ToString(), _encoding);
        }

        private MigrationScheme _previous = new MigrationScheme();

        private static MigrationScheme read(IEnumerable<string> lines)
        {
            var scheme = new MigrationScheme();
            foreach (var line in lines.Select(l => l.Split('\t')).Where(l => l.Length == 3))
            {
                SortedDictionary<string, string> columns;
                if (!scheme.TryGetValue(line[0], out columns))
                    scheme[line[0]] = columns = new SortedDictionary<string, string>();
                columns[line[1]] = line[2];
            }
            return scheme;
        }
    }
}
