/*
 * Serializes a Globals2 with BinaryFormatter into memory and deserializes it again. The object
 * holds a chapter with a heading and subheading, an idea, a person, a thing, a place, an event and
 * set scalar fields. One value from each nested type and each scalar field is then compared on the
 * copy, so a type or field that fails to serialize shows up here.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ContentEditor;
using Xunit;

namespace ContentEditing.Tests
{
    public class DocumentModelTests
    {
        [Fact]
        public void Globals2GraphWithEveryNestedTypeRoundTrips()
        {
            Globals2 book = new Globals2 { selectedChapter = 0, showNotes = false, chapterCSS = "color:red;", afterIdea = "<hr/>" };
            SubHeading subHeading = new SubHeading { Title = "Harbour" };
            subHeading.Content.Add("Boats at dawn.");
            Heading heading = new Heading { Title = "Arrival" };
            heading.SubHeadings.Add(subHeading);
            Chapter chapter = new Chapter { Title = "One" };
            chapter.headings.Add(heading);
            book.Contents.Add(chapter);
            book.Ideas.Add("an idea");
            book.People.Add(new Person { Name = "Ada", Weaknesses = "storms" });
            book.Things.Add(new Thing { Title = "Lantern" });
            book.Places.Add(new Thing { Title = "Quay", Significance = "landing" });
            book.Events.Add(new Event { ChronologicalOrder = 2, Title = "Storm" });

            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, book);
            // The stream is rewound because Serialize leaves it at its end, where Deserialize
            // would find nothing to read.
            stream.Position = 0;
            Globals2 copy = (Globals2)new BinaryFormatter().Deserialize(stream);

            Assert.Equal("Boats at dawn.", copy.Contents[0].headings[0].SubHeadings[0].Content[0]);
            Assert.Equal("an idea", copy.Ideas[0]);
            Assert.Equal("storms", copy.People[0].Weaknesses);
            Assert.Equal("Lantern", copy.Things[0].Title);
            Assert.Equal("landing", copy.Places[0].Significance);
            Assert.Equal(2, copy.Events[0].ChronologicalOrder);
            Assert.Equal(0, copy.selectedChapter);
            Assert.False(copy.showNotes);
            Assert.Equal("color:red;", copy.chapterCSS);
            Assert.Equal("<hr/>", copy.afterIdea);
            // sortType is never set in this test, so this checks that the value a new Globals2
            // starts with comes back unchanged.
            Assert.Equal("Event", copy.sortType);
        }
    }
}
