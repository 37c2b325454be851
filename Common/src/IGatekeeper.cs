/*
 * Declares add and remove operations on String keys, each reporting its outcome as a Boolean.
 */
using System;
namespace Common;

public interface IGatekeeper
{
    Boolean TryAdd(String key);
    Boolean TryRemove(String key);
}
