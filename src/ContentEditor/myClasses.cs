/*
 * Defines the data for a structured writing project and the settings around it. The document text
 * is a tree: a list of Chapter, each holding Heading objects, each holding SubHeading objects, and
 * every level keeps its own list of paragraph strings. Alongside it sit the backstage lists of
 * references, ideas, notes, people, things, places and events. Globals keeps all of this, plus
 * selection indices, display flags and per-element style and wrapper strings, in static fields
 * shared across the process. Globals2 repeats the same fields as a serializable instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ContentEditor
{
    /// <summary>
    /// Lowest level of the tree: it has a title and paragraphs but no child list, so nesting stops
    /// here.
    /// </summary>
    [Serializable]
    public class SubHeading  //level four
    {
        public string Title = "";
        public List<string> Content = new List<string>();
    }

    /// <summary>
    /// A heading carries its own Content as well as its sub-headings, so text can sit directly
    /// under a heading and not only inside its sub-headings.
    /// </summary>
    [Serializable]
    public class Heading   //level three
    {
        public string Title = "";
        public List<SubHeading> SubHeadings = new List<SubHeading>();
        public List<string> Content = new List<string>();
    }

    [Serializable]
    public class Chapter  //level two
    {
        public string Title = "";
        /// <summary>
        /// Unlike the other collections this field name is lower-case; serializers that record
        /// member names write it as spelled, so renaming it would stop data written under the old
        /// name from mapping onto it.
        /// </summary>
        public List<Heading> headings = new List<Heading>();
        public List<string> Content = new List<string>();
    }

    /// <summary>
    /// Every descriptive field is free text, so nothing here enforces structure inside a character
    /// description.
    /// </summary>
    [Serializable]
    public class Person
    {
        public string Name = "";
        public string RankTitle = "";
        public string Characteristics = "";
        public string Roles = "";
        public string GrowthProgression = "";
        public string Strengths = "";
        public string Weaknesses = "";
    }

    [Serializable]
    public class Thing
    {
        public string Title = "";
        public string Significance = "";
        public string Characteristics = "";
        public string Note = "";
    }

    [Serializable]
    public class Event
    {
        /// <summary>
        /// The only numeric field among the record types; it starts at 0, so events whose order is
        /// never set all share the same value.
        /// </summary>
        public int ChronologicalOrder = 0;
        public string Title = "";
        public string PeopleInvolved = "";
        public string PeopleAffected = "";
        public string Results = "";
        public string Description = "";
    }

    /// <summary>
    /// Static, so exactly one copy exists per process and every form reads and writes the same
    /// values. Static classes cannot be instantiated, so these values cannot be serialized as an
    /// object directly.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Selection indices start at -1, which is below every valid List index, so code must check
        /// them before indexing into Contents.
        /// </summary>
        public static int selectedChapter = -1;
        public static int selectedHeading = -1;
        public static int selectedSubHeading = -1;
        public static int upDownMove = -1;

        public static string clipBoard = "";
        public static string contentRefreshType = "";

        public static string sortType = "Event";

        //this is for the file we are working with
        public static List<Chapter> Contents = new List<Chapter>();  //the text of the documenet is store here
        /// <summary>
        /// Each of these holds one object created when the class is first used; code that changes
        /// its fields changes that shared object rather than a fresh one.
        /// </summary>
        public static Chapter tChapter = new Chapter();
        public static Heading tHeading = new Heading();
        public static SubHeading tSubHeading = new SubHeading();

        //this is for the backstage material
        public static List<string> References = new List<string>();
        public static List<string> Ideas = new List<string>();
        public static List<string> Notes = new List<string>();
        public static List<Person> People = new List<Person>();
        public static List<Thing> Things = new List<Thing>();
        /// <summary>
        /// Places reuses the Thing shape, so a place has a title, significance, characteristics and
        /// note, with no fields of its own.
        /// </summary>
        public static List<Thing> Places = new List<Thing>();
        public static List<Event> Events = new List<Event>();

        /// <summary>
        /// All visibility flags start as true.
        /// </summary>
        public static bool showReferences = true;
        public static bool showContents = true;
        public static bool showGoals = true;
        public static bool showIdeas = true;
        public static bool showToDo = true;
        public static bool showNotes = true;
        public static bool showPeople = true;
        public static bool showPlaces = true;
        public static bool showThings = true;
        public static bool showEvents = true;

        /// <summary>
        /// Each style string is a semicolon-separated list of inline CSS declarations; only the
        /// chapter style sets colour, size and weight, while the rest set alignment alone.
        /// </summary>
        public static string chapterCSS = "text-align:center;color:#9EA8E8;font-size:28px;font-weight:bold;";
        public static string headerCSS = "text-align:center;";
        public static string subheaderCSS = "text-align:center;";
        public static string contentCSS = "text-align:left;";
        public static string referenceCSS = "text-align:left;";
        public static string peopleCSS = "text-align:left;";
        public static string placeCSS = "text-align:left;";
        public static string thingCSS = "text-align:left;";
        public static string eventCSS = "text-align:left;";
        public static string noteCSS = "text-align:left;";
        public static string ideaCSS = "text-align:left;";

        /// <summary>
        /// Each element kind has a before and after string pair that can hold text to wrap around
        /// that element.
        /// </summary>
        public static string beforeChapter = "";
        public static string afterChapter = "";
        public static string beforeHeading = "";
        public static string afterHeading = "";
        public static string beforeSubHeading = "";
        public static string afterSubHeading = "";
        public static string beforeContent = "";
        public static string afterContent = "";
        public static string beforeReference = "";
        public static string afterReference = "";
        public static string beforePerson = "";
        public static string afterPerson = "";
        public static string beforePlace = "";
        public static string afterPlace = "";
        public static string beforeThing = "";
        public static string afterThing = "";
        public static string beforeEvent = "";
        public static string afterEvent = "";
        public static string beforeNote = "";
        public static string afterNote = "";
        public static string beforeIdea = "";
        public static string afterIdea = "";
    }

    /// <summary>
    /// Instance copy of every Globals field with the same names, types and defaults. Static fields
    /// are never part of an object's serialized state, so marking this class Serializable gives the
    /// settings and content a form that runtime serializers can write and read.
    /// </summary>
    [Serializable]
    public class Globals2
    {
        /// <summary>
        /// Matches Globals, so values can be copied across field by field without conversion.
        /// </summary>
        public int selectedChapter = -1;
        public int selectedHeading = -1;
        public int selectedSubHeading = -1;
        public int upDownMove = -1;

        public string clipBoard = "";
        public string contentRefreshType = "";

        public string sortType = "Event";

        //this is for the file we are working with
        public List<Chapter> Contents = new List<Chapter>();  //the text of the documenet is store here
        /// <summary>
        /// As in Globals, these each start as a new empty object per Globals2 instance.
        /// </summary>
        public Chapter tChapter = new Chapter();
        public Heading tHeading = new Heading();
        public SubHeading tSubHeading = new SubHeading();

        //this is for the backstage material
        public List<string> References = new List<string>();
        public List<string> Ideas = new List<string>();
        public List<string> Notes = new List<string>();
        public List<Person> People = new List<Person>();
        public List<Thing> Things = new List<Thing>();
        public List<Thing> Places = new List<Thing>();
        public List<Event> Events = new List<Event>();

        public bool showReferences = true;
        public bool showContents = true;
        public bool showGoals = true;
        public bool showIdeas = true;
        public bool showToDo = true;
        public bool showNotes = true;
        public bool showPeople = true;
        public bool showPlaces = true;
        public bool showThings = true;
        public bool showEvents = true;

        public string chapterCSS = "text-align:center;color:#9EA8E8;font-size:28px;font-weight:bold;";
        public string headerCSS = "text-align:center;";
        public string subheaderCSS = "text-align:center;";
        public string contentCSS = "text-align:left;";
        public string referenceCSS = "text-align:left;";
        public string peopleCSS = "text-align:left;";
        public string placeCSS = "text-align:left;";
        public string thingCSS = "text-align:left;";
        public string eventCSS = "text-align:left;";
        public string noteCSS = "text-align:left;";
        public string ideaCSS = "text-align:left;";

        public string beforeChapter = "";
        public string afterChapter = "";
        public string beforeHeading = "";
        public string afterHeading = "";
        public string beforeSubHeading = "";
        public string afterSubHeading = "";
        public string beforeContent = "";
        public string afterContent = "";
        public string beforeReference = "";
        public string afterReference = "";
        public string beforePerson = "";
        public string afterPerson = "";
        public string beforePlace = "";
        public string afterPlace = "";
        public string beforeThing = "";
        public string afterThing = "";
        public string beforeEvent = "";
        public string afterEvent = "";
        public string beforeNote = "";
        public string afterNote = "";
        public string beforeIdea = "";
        public string afterIdea = "";

    }
}
