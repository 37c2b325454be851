/*
 * Declares one method that returns the build date as a String rather than a DateTime.
 */
using System;

namespace Common;

public interface IBuildDate {
    String GetBuildDate();
}
