// Example for the document model: fills a Globals2, writes it to a file with BinaryFormatter,
// reads it back into a new object and prints its outline.
// Usage: mono DocumentModel.exe [FILE]
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ContentEditor;

namespace DocumentModel
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument the graph goes to book.bin in the working directory; File.Create
            // below overwrites any file already there.
            string file = args.Length > 0 ? args[0] : "book.bin";

            SubHeading subHeading = new SubHeading { Title = "The harbour" };
            subHeading.Content.Add("Boats came in at dawn.");
            Heading heading = new Heading { Title = "Arrival" };
            heading.SubHeadings.Add(subHeading);
            Chapter chapter = new Chapter { Title = "Chapter One" };
            chapter.headings.Add(heading);
            // Every nested type is reached from this single Globals2 root, so one Serialize call
            // writes the whole graph.
            Globals2 book = new Globals2();
            book.Contents.Add(chapter);
            book.People.Add(new Person { Name = "Ada", Roles = "Harbour master" });
            book.Events.Add(new Event { ChronologicalOrder = 1, Title = "The storm" });

            using (FileStream stream = File.Create(file))
            {
                new BinaryFormatter().Serialize(stream, book);
            }

            Globals2 readBack;
            using (FileStream stream = File.OpenRead(file))
            {
                // Deserialize returns object, so the cast is needed; the result is a new graph
                // separate from book, which shows the data came from the file.
                readBack = (Globals2)new BinaryFormatter().Deserialize(stream);
            }

            Console.WriteLine("Read back from " + file + ":");
            foreach (Chapter c in readBack.Contents)
            {
                Console.WriteLine(c.Title);
                // Each level is indented two spaces more than the one above, so the outline shows
                // chapter, heading and subheading.
                foreach (Heading h in c.headings)
                {
                    Console.WriteLine("  " + h.Title);
                    foreach (SubHeading s in h.SubHeadings)
                    {
                        // All paragraphs of a subheading are joined with spaces on one line, here
                        // "    The harbour: Boats came in at dawn.".
                        Console.WriteLine("    " + s.Title + ": " + string.Join(" ", s.Content));
                    }
                }
            }
            foreach (Person p in readBack.People)
            {
                Console.WriteLine("Person: " + p.Name + " (" + p.Roles + ")");
            }
            foreach (Event e in readBack.Events)
            {
                Console.WriteLine("Event " + e.ChronologicalOrder + ": " + e.Title);
            }
        }
    }
}
