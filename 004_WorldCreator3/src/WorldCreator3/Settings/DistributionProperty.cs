/*
 * Represents one node in a tree of distribution settings and turns that tree into shader source
 * text. Children sit in the base list and effects sit in the separate Effects list. UpdateOrder
 * rebuilds OrderedProperties, and UpdateIndices then numbers the nodes, group depths and texture
 * slots along that order; GetCode and GetOperationCode read those numbers. Call UpdateOrder before
 * UpdateIndices or GetCode, since both read OrderedProperties. Add, Insert and Remove keep each
 * child's Parent link in step with the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SeedContracts;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types.Collections;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.Distributions;

namespace WorldCreator3.Settings;

[Localizable( false )]
public abstract partial class DistributionProperty : EventList<DistributionProperty>, IBiomeNode, UI.Controls.ITreeViewItem<DistributionProperty>
{
    /// <summary>
    /// Holds the enabled effects in their Effects list order, refilled by UpdateOrder and not
    /// serialized.
    /// </summary>
    [IgnoreDataMember] public readonly List<DistributionEffect> ActiveEffects = new();

    /// <summary>
    /// Holds the processing order built by UpdateOrder. Anything that follows a result processor
    /// goes into that processor's own list instead, so this forms a nested tree rather than a flat
    /// list.
    /// </summary>
    [IgnoreDataMember] public readonly List<DistributionProperty> OrderedProperties = new();

    [Localizable( false )]
    public abstract string GetLogic();

    [JsonIgnore] public override bool ChildrenVisible => base.ChildrenVisible;

    public string GetCode()
    {
        // Concatenates the code of enabled ordered children, each of which recurses through its
        // own ordered children.
        string code = "";
        if ( OrderedProperties.Count > 0 )
        {
            foreach ( DistributionProperty child in OrderedProperties )
            {
                if ( !child.Enabled ) continue;
                code += child.GetCode() + "\n";
            }
        }

        // When any child produced code, it is wrapped in a branch on parameter1. For GroupIndex 2,
        // the block runs when parameter1 is 3, and when parameter1 is 2 the code returns 3. This
        // node's own logic is appended either way.
        if ( code.Length > 0 ) code = $"if ( parameter1 == {GroupIndex + 1} )\n{{\n{code}}} else if ( parameter1 == {GroupIndex} ) return {GroupIndex + 1};\n\n";

        return code + GetLogic();
    }

    /// <summary>
    /// Yields enabled nodes in order, but does not descend below a yielded result processor. The
    /// only exception is the starting node when skipFirst is true. A disabled node ends its own
    /// branch.
    /// </summary>
    public IEnumerable<DistributionProperty> GetActivePropertiesInRenderPass( bool skipFirst )
    {
        if ( !Enabled ) yield break;
        if ( !skipFirst )
        {
            yield return this;
            if ( IsResultProcessor ) yield break;
        }

        foreach ( DistributionProperty child in OrderedProperties )
        {
            foreach ( DistributionProperty renderProperty in child.GetActivePropertiesInRenderPass( false ) ) yield return renderProperty;
        }
    }

    public string Name { get; set; }

    [Localizable( false )]
    public virtual string GetResultLogic( int resultIndex, int passIndex = 0 )
    {
        return "";
    }

    [IgnoreDataMember] public virtual bool IsResultProcessor => false;
    [IgnoreDataMember] public int Index { get; set; }
    [IgnoreDataMember] public int TextureIndex { get; set; }
    [IgnoreDataMember] public int GroupIndex { get; set; }
    [IgnoreDataMember] public int ContainerIndex { get; set; }
    public DistributionOperation Operation { get; set; }
    public bool Enabled { get; set; }
    public bool ClampResult { get; set; }
    [IgnoreDataMember] public DistributionProperty Parent { get; private set; }
    [IgnoreDataMember] public virtual int PassCount => 1;
    public List<DistributionEffect> Effects { get; set; } = new();

    [JsonIgnore] public bool IsDirty { get; set; }

    protected virtual int GeneratorTimeTicks1024 => 20000;

    protected virtual TimeSpan GetGeneratorTime( int index )
    {
        // The shift doubles the time per index. With the default 20000 ticks, index 0 gives
        // 20000*2/1024 = 39 ticks, and index 3 gives 20000*16/1024 = 312.5, cast to 312 ticks.
        float sub = ( 2 << index ) / 1024f;

        return new TimeSpan( (long)( GeneratorTimeTicks1024 * sub ) );
    }

    public TimeSpan GetTotalGeneratorTime( int index )
    {
        TimeSpan time                                        = new();
        // Sums over this node, every effect and every descendant, whether enabled or not.
        foreach ( DistributionProperty property in GetAllPropertiesAndEffects() ) time += property.GetGeneratorTime( index );
        return time;
    }

    [JsonIgnore] public object Selected { get; set; }

    [RangeSliderControl( 0, 1f, false, nameof( Weight ), PropertyChangedType.Dynamic )]
    [UIIgnore]
    public float Weight { get; set; }

    [RangeSliderControl( 0, 1f, false, nameof( BlendValue ), PropertyChangedType.Dynamic )]
    public float BlendValue { get; set; }

    public override void Add( DistributionProperty item )
    {
        // Parent is set before the item joins the list.
        item.Parent = this;
        base.Add( item );
    }

    public T AddGet<T>( T item ) where T : DistributionProperty
    {
        // Does the same as Add but returns the item with its own type, so a caller can keep using
        // it.
        item.Parent = this;
        base.Add( item );
        return item;
    }

    public virtual IEnumerable<float> Update( CommandList cl, uint width, uint height )
    {
        yield break;
    }

    public virtual void Load( CommandList cl )
    {
    }

    public virtual void Initialize()
    {
    }

    public override bool Remove( DistributionProperty item )
    {
        // Parent is cleared only if removal succeeds, so an item not in this list keeps its
        // Parent.
        if ( base.Remove( item ) )
        {
            item.Parent = null;
            return true;
        }

        return false;
    }

    public override void Insert( int index, DistributionProperty item )
    {
        item.Parent = this;
        base.Insert( index, item );
    }

    public void UpdateOrder()
    {
        OrderedProperties.Clear();
        ActiveEffects.Clear();
        DistributionProperty lastProcessor = null;
        // Walks Effects from last to first. Each enabled effect goes under the most recent result
        // processor, or under this node if there is none yet. For effects [A, P, B] with P a
        // processor, this node gets B then P, and A goes under P.
        for ( int effectIndex = 0; effectIndex < Effects.Count; effectIndex++ )
        {
            DistributionEffect effect = Effects[Effects.Count - 1 - effectIndex];
            // Cleared before the Enabled check, so a disabled effect also loses any stale order.
            effect.OrderedProperties.Clear();
            if ( !effect.Enabled ) continue;
            if ( lastProcessor != null ) lastProcessor.OrderedProperties.Add( effect );
            else OrderedProperties.Add( effect );

            if ( effect.IsResultProcessor ) lastProcessor = effect;
        }

        foreach ( DistributionEffect effect in Effects )
        {
            if ( effect.Enabled ) ActiveEffects.Add( effect );
        }

        // Enabled children reorder themselves first and then follow all effects, under the last
        // processor if there is one.
        foreach ( DistributionProperty child in this )
        {
            if ( !child.Enabled ) continue;

            child.UpdateOrder();
            if ( lastProcessor != null ) lastProcessor.OrderedProperties.Add( child );
            else OrderedProperties.Add( child );
        }
    }

    public IEnumerable<DistributionProperty> GetActiveProperties( bool ignoreSelf = false,
        bool                                 includeChildren = true )
    {
        if ( !Enabled ) yield break;

        if ( !ignoreSelf ) yield return this;
        foreach ( DistributionProperty child in OrderedProperties )
        {
            // With includeChildren false, direct ordered children are yielded without an Enabled
            // check.
            if ( includeChildren ) foreach ( DistributionProperty activeProperty in child.GetActiveProperties() ) yield return activeProperty;
            else yield return child;
        }
    }

    /// <summary>
    /// Works like GetActiveProperties but ignores Enabled throughout.
    /// </summary>
    public IEnumerable<DistributionProperty> GetProperties( bool ignoreSelf = false, bool includeChildren = true )
    {
        if ( !ignoreSelf ) yield return this;
        foreach ( DistributionProperty child in OrderedProperties )
        {
            if ( includeChildren ) foreach ( DistributionProperty activeProperty in child.GetProperties() ) yield return activeProperty;
            else yield return child;
        }
    }

    /// <summary>
    /// Uses the raw Effects and child lists rather than OrderedProperties, so order and Enabled
    /// play no part.
    /// </summary>
    public IEnumerable<DistributionProperty> GetAllPropertiesAndEffects()
    {
        yield return this;

        foreach ( DistributionEffect effect in Effects ) yield return effect;

        foreach ( DistributionProperty child in this )
        foreach ( DistributionProperty childProperty in child.GetAllPropertiesAndEffects() )
            yield return childProperty;
    }

    public void WalkOrderedProperties( PropertyWalker walker, bool ignoreSelf = false )
    {
        bool walk = true;
        // The walker may set walk to false to skip this node's descendants. Only this first level
        // reads OrderedProperties; deeper levels go through WalkProperties over the raw child
        // lists.
        walker( this, ref walk );
        if ( !walk ) return;
        foreach ( DistributionProperty child in OrderedProperties )
        {
            if ( !child.Enabled ) continue;
            child.WalkProperties( walker );
        }
    }

    public void WalkProperties( PropertyWalker walker, bool ignoreSelf = false )
    {
        bool walk = true;
        walker( this, ref walk );
        if ( !walk ) return;
        foreach ( DistributionProperty child in this )
        {
            if ( !child.Enabled ) continue;
            child.WalkProperties( walker );
        }
    }

    public T Find<T>( string name ) where T : DistributionProperty
    {
        // Returns the first node with a matching name. If that node is not a T, the result is null
        // and the search does not continue.
        foreach ( DistributionProperty property in GetAllPropertiesAndEffects() )
            if ( property.Name != null && name == property.Name )
                return property as T;

        return null;
    }

    public string GetFieldName( string field )
    {
        // Puts the field before the index, for example TypeName_Weight_4. GetVarPrefix puts it
        // after, as TypeName_4_Weight.
        return $"{GetType().Name}_{field}_{Index}";
    }

    public int GetTextureIndex( int idx, int texCount )
    {
        // Gives -1 for an index past the count; otherwise it offsets from the TextureIndex set in
        // UpdateIndices.
        if ( idx >= texCount ) return -1;
        return TextureIndex + idx;
    }

    protected string GetVarPrefix( string field )
    {
        return $"{GetType().Name}_{Index}_{field}";
    }

    public string GetOperationCode( string leftValue, string rightValue )
    {
        string postCode = "";
        // Weight scales the right value for Add, Subtract and Multiply. For Min and Max it blends
        // between the left value and the min or max.
        postCode = Operation switch
        {
            DistributionOperation.Add      => $"{leftValue} + {rightValue} * {GetFieldName( "Weight" )}",
            DistributionOperation.Subtract => $"{leftValue} - {rightValue} * {GetFieldName( "Weight" )}",
            DistributionOperation.Min      => $"( 1 - {GetFieldName( "Weight" )} ) * {leftValue} + min( {leftValue}, {rightValue} ) * {GetFieldName( "Weight" )}",
            DistributionOperation.Max      => $"( 1 - {GetFieldName( "Weight" )} ) * {leftValue} + max( {leftValue}, {rightValue} ) * {GetFieldName( "Weight" )}",
            DistributionOperation.Multiply => $"{leftValue} * {rightValue} * {GetFieldName( "Weight" )}",
            _                              => postCode
        };

        // With ClampResult, the result is clamped to 0..1 and BlendValue is not used. Otherwise it
        // is mixed with the old left value by BlendValue.
        return ClampResult
                   ? $"{leftValue} = clamp( {postCode}, 0, 1 );"
                   : $"{leftValue} = {postCode} * {GetFieldName( "BlendValue" )} + {leftValue} * (1 - {GetFieldName( "BlendValue" )} );";
    }

    public void UpdateIndices( ref int index, ref int highestGroupIndex, ref int textureIndex, int groupIndex = 0 )
    {
        // Numbers the nodes in preorder: a node takes index, each enabled child is entered after
        // one increment, and the node adds one more on exit. For a root with one leaf starting at
        // 0, the root gets 0, the leaf gets 1, and index ends at 3.
        Index      = index;
        GroupIndex = groupIndex;
        if ( groupIndex > highestGroupIndex ) highestGroupIndex = groupIndex;
        if ( OrderedProperties.Count > 0 )
        {
            // Children sit one group deeper than their parent, and highestGroupIndex records the
            // deepest group reached.
            groupIndex++;
            foreach ( DistributionProperty child in OrderedProperties )
            {
                if ( !child.Enabled ) continue;

                // Only children that provide data get texture slots, packed one after another by
                // TextureCount.
                if ( child is IDistributionData textureProvider )
                {
                    child.TextureIndex =  textureIndex;
                    textureIndex       += textureProvider.TextureCount;
                }

                index++;
                child.UpdateIndices( ref index, ref highestGroupIndex, ref textureIndex, groupIndex );
            }
        }

        index++;
    }

    public void Clear()
    {
        // Disposes children and effects as well, unlike ClearWithoutDispose, which only empties
        // both lists.
        Dispose();
    }

    public void ClearWithoutDispose()
    {
        Effects.Clear();
        base.Clear();
    }

    public override void Dispose()
    {
        // Disposes effects and children recursively, then empties both lists.
        foreach ( DistributionEffect effect in Effects ) effect.Dispose();
        foreach ( DistributionProperty property in this ) property.Dispose();

        Effects.Clear();
        base.Clear();
    }

    public void Deserialization( CommandList cl )
    {
        // Parent is not serialized, so it is restored here. Each child's subtree is handled before
        // that child's Load runs, and Effects are not visited.
        foreach ( DistributionProperty property in this )
        {
            property.Parent = this;
            property.Deserialization( cl );
            property.Load( cl );
        }
    }

    public override string ToString()
    {
        return GetType().Name;
    }
}
