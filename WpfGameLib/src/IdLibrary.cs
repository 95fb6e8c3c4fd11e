namespace WpfGameLib
{
   using System.IO;
   using System.Text;
   using NLog;

   /// <summary>
   /// Support for the Logit, LogitDetailToString and ToXML methods of the game's data classes.
   /// </summary>
   public static class IdLibrary
   {
      /// <summary>
      /// How much of an object Logit writes. Each class has its own names, and every name is a
      /// value of its own, because the Logit methods switch on them.
      /// </summary>
      public enum LogDocDepth
      {
         // Alliance, AllianceList
         NO, SHORT, LONG, VAR,
         // AtlantisScenarioItem, AtlantisScenarioList
         SingleLineNoLabel, OneLine, PartialDetails, Full,
         // BattleItem, BattleList
         NONE, INLINE, TERSE, SHALLOW, DEEP,
         // EventItem, EventList
         SINGLELINE, ONELINE,
         // FigureItem, FigureList
         MINI, BASIC, MOST, DETAILED,
         // PlayerList
         LIST, MEDIUM,
         // SpyItem, SpyList
         LOW, HEADER, SEMI_ONELINERS, BRIEF_ONELINERS, ALL_ONELINERS,
         // TechnologyItem, TechnologyList
         SCALAR, LIST_ONLY, LIST_AND_ALL_ITEMS, LIST_AND_ALL_DETAILS
      }

      /// <summary>
      /// A StringWriter that reports UTF-8, so XmlSerializer writes encoding="utf-8" in the XML
      /// declaration rather than the utf-16 of a plain StringWriter.
      /// </summary>
      public class Utf8StringWriter : StringWriter
      {
         public override Encoding Encoding
         {
            get { return Encoding.UTF8; }
         }
      }

      /// <summary>
      /// True when aLogger writes messages of aLevel, so callers can skip building log text that
      /// would be thrown away.
      /// </summary>
      public static bool WithinLoggerLevel(Logger aLogger, LogLevel aLevel)
      {
         return aLogger.IsEnabled(aLevel);
      }
   }
}
