using System.Collections.Generic;

// A set of kinds of game objects, e.g. the ones a loot target takes.
public class FTypeArray : List<FType>
{
}
