/*
 * Plain record of one word with start and end positions, tags and a time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lantevan
{
 public class WordInfo
 {
  public string word;
  public int start;
  public int end;
     public string[] tags;
     public float time;
 }
}
