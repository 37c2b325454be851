/*
 * Declares a Boolean Void property that implementers must let callers both read and set.
 */
namespace Common.Data.Base;

public interface IVoidable {
    bool Void { get; set; }
}
