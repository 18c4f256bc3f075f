/*
 * Event data carrying an Allow flag that starts false and that handlers may set.
 */
using System;
using System.Windows.Forms;

namespace Fences
{
 public class DeleteItemEventArgs : EventArgs
 {
  private bool allow = false;
  public bool Allow
  {
   get => allow;
   set => allow = value;
  }
 }
}
