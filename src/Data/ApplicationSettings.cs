/*
 * Settings are read and written as key/value rows in the context's PropertyValues, and a
 * TypographicRepository built over the same context is exposed. Each setter inserts or updates one
 * row and saves at once. The object owns the context: disposing it disposes the context that the
 * repository also uses.
 */
using System;
using System.Linq;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.Data
{
    internal class ApplicationSettings : IApplicationSettings, IDisposable
    {
        public ApplicationSettings(ApplicationDbContext context)
        {
            this.context = context;
            // The repository receives this same context. Any changes it has staged are therefore
            // written by the SaveChanges calls in the setters below.
            this.typographics = new TypographicRepository(context);
        }

        private readonly ApplicationDbContext context;
        private TypographicRepository typographics;

        public ITypographicRepository Typographics
        {
            get { return this.typographics; }
        }

        public void Dispose()
        {
            this.context.Dispose();
        }

        public byte[] GetBytes(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // SingleOrDefault returns null when no row has the key and throws if more than one
            // does. A row whose Bytes column is null also gives null, so the caller cannot tell
            // the two cases apart.
            var value = this.context.PropertyValues.Where(x => x.Key == key).Select(x => x.Bytes).SingleOrDefault();
            return value;
        }

        public string GetString(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            return this.context.PropertyValues.Where(x => x.Key == key).Select(x => x.Text).SingleOrDefault();
        }

        public void SetBytes(string key, byte[] value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // Find takes primary-key values, so Key serves as the PropertyValue key. An entity
            // already tracked by the context is returned without a query.
            var pair = this.context.PropertyValues.Find(key);
            if (pair == null)
            {
                pair = new PropertyValue();
                pair.Key = key;
                // A new row gets only Bytes, and Text stays at its default. One key can carry both
                // a Text and a Bytes value, because each setter touches only its own column.
                pair.Bytes = value;
                this.context.PropertyValues.Add(pair);
            }
            else
            {
                pair.Bytes = value;
            }
            // SaveChanges writes every pending change on the shared context, not just this row.
            this.context.SaveChanges();
        }

        public void SetString(string key, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // This follows the same upsert pattern as SetBytes, but on the Text column.
            var pair = this.context.PropertyValues.Find(key);
            if (pair == null)
            {
                pair = new PropertyValue();
                pair.Key = key;
                pair.Text = value;
                this.context.PropertyValues.Add(pair);
            }
            else
            {
                pair.Text = value;
            }
            this.context.SaveChanges();
        }
    }
}
