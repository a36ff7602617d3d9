using System.Collections;

namespace Pelrira.Reports.Maui.Engine.Core;

/// <summary>A read-only list that holds exactly one item.</summary>
public sealed class SingleItemList<T> : IReadOnlyList<T>
{
    private readonly T item;

    public SingleItemList(T item) => this.item = item;

    public T this[int index] => index == 0 ? item : throw new ArgumentOutOfRangeException(nameof(index));

    public int Count => 1;

    public IEnumerator<T> GetEnumerator()
    {
        yield return item;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
