/*
 * Holds compile-time version strings for the build; SVRevision joins Version and Revision into
 * "9.0.0.10376".
 */
using System;

internal static class RevisionClass {
  public const string Version = "9.0";
  public const string FilePostFix = "90";
  public const string FileVersion = "9.0";
  public const string NetVersion = "2.0";
  public const string Ver = "la";
  public const string NetVer = "20";
  public const string Revision = "10376";

  internal const int CurYear = 2013;

  public const string SVCopyright = "(c) 2001-2013 DorbeVo";
  public const string SVRevision = Version + ".0." + Revision;
}
