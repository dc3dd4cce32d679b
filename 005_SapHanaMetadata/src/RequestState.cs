/*
 * Bundles one request's header, query, path, body, token, scope, key, value and state text buffers
 * with an integer counter. Reset empties all the buffers and zeroes the counter, and Clone copies
 * the object.
 */
using System;

namespace SapHana.Metadata
{
  sealed class RequestState : ICloneable
  {
    public void Reset()
    {
      header.Clear();
      query.Clear();
      path.Clear();
      body.Clear();
      counter = 0;
      token.Clear();
      scope.Clear();
      key.Clear();
      value.Clear();
      state.Clear();
    }

    public string GetHeader()
    {
      return header.GetText();
    }

    public string GetQuery()
    {
      return query.GetText();
    }

    public string GetPath()
    {
      return path.GetText();
    }

    public string GetBody()
    {
      return body.GetText();
    }

    public int GetCounter()
    {
      return counter;
    }

    public string GetToken()
    {
      return token.GetText();
    }

    public string GetScope()
    {
      return scope.GetText();
    }

    public string GetKey()
    {
      return key.GetText();
    }

    public string GetValue()
    {
      return value.GetText();
    }

    public string GetState()
    {
      return state.GetText();
    }

    public object Clone()
    {
      // MemberwiseClone is shallow, so the copy shares the same TextBuffer instances as the
      // original. Clearing or changing one object's buffers, including through Reset, affects the
      // other, and only counter is copied independently.
      return this.MemberwiseClone();
    }

    private int counter = 0;
    private TextBuffer header = new TextBuffer();
    private TextBuffer query = new TextBuffer();
    private TextBuffer path = new TextBuffer();
    private TextBuffer body = new TextBuffer();
    private TextBuffer token = new TextBuffer();
    private TextBuffer scope = new TextBuffer();
    private TextBuffer key = new TextBuffer();
    private TextBuffer value = new TextBuffer();
    private TextBuffer state = new TextBuffer();
  }
}
