using System;

namespace SapHana.Metadata {
  /// <summary>
  /// Marks a connection property of the basic set (server, port, user, password) that a property
  /// browser shows first.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  internal sealed class MyBrowsable : Attribute {
  }
}
