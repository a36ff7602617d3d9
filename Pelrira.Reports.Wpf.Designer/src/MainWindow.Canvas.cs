/*
 * Handles pointer work on the design canvas: selecting by click or rubber band, moving and
 * rotating selected items, drawing new objects with the active tool, and opening the context menu.
 * Each gesture first clones the document in BeginPointerGestureSnapshot.
 * CommitPointerGestureHistory later pushes that clone to history, or CancelPointerInteraction puts
 * it back. The fields selection, selected, propertyTarget, dragging and dirty are shared by every
 * handler, and most paths end in Render. Rendered object bitmaps are also cached here, with limits
 * on entry count and total bytes.
 */
using Microsoft.Win32;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.Reports.Maui.Engine.Localization;
using Pelrira.Reports.Maui.Engine.Rendering;
using System;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Text=Pelrira.Reports.Maui.Engine.Localization.HostTextCatalog;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow
{
	private void CacheRenderedObject(string key,BitmapSource source,(int X,int Y,float Resolution) placement)
	{
		// Counts four bytes per pixel, so a 2000×2000 bitmap costs 16,000,000 bytes.
		long Bytes(BitmapSource value)=>(long)value.PixelWidth*value.PixelHeight*4;
		this.renderedObjectPlacement??=new(StringComparer.Ordinal);
		// Clears everything only when no raster set is in use and the cache would exceed 512
		// entries or 128 MiB (134,217,728 bytes) including the new bitmap. Eight 2000×2000 bitmaps
		// hold 128,000,000 bytes, so adding a ninth gives 144,000,000 and empties the cache first.
		// While canvasRastersInUse is set, nothing is cleared here and TrimCanvasRasterCache does
		// the eviction instead.
		if(this.canvasRastersInUse is null
		   &&(this.renderedObjectCache.Count>=512||this.renderedObjectCache.Values.Sum(Bytes)+Bytes(source)>128L*1024*1024))
		{
			this.renderedObjectCache.Clear();
			this.renderedObjectPlacement.Clear();
		}
		this.renderedObjectCache[key]=source;
		this.renderedObjectPlacement[key]=placement;
	}

	private void TrimCanvasRasterCache()
	{
		// Acts only while an in-use set exists and the same 512-entry or 128 MiB limit is
		// exceeded.
		if(this.canvasRastersInUse is null
		   ||(this.renderedObjectCache.Count<512
		      &&this.renderedObjectCache.Values.Sum(static value=>(long)value.PixelWidth*value.PixelHeight*4)<=128L*1024*1024))
			return;
		// Evicts only keys outside the in-use set, so the cache can stay over the limit if every
		// entry is in use. ToArray takes a copy so removing from the dictionary does not break the
		// enumeration.
		foreach(var key in this.renderedObjectCache.Keys.Where(key=>!this.canvasRastersInUse!.Contains(key)).ToArray())
		{
			this.renderedObjectCache.Remove(key);
			this.renderedObjectPlacement?.Remove(key);
		}
	}

	private void ScheduleCanvasRasterRefresh()
	{
		// The queued flag merges repeated calls into one Background dispatcher callback. Nothing
		// is queued when the raster DPI is within 0.001 of the DPI last rendered.
		if(!this.IsLoaded||this.canvasRasterRefreshQueued
				  ||Math.Abs(this.CanvasRasterDpi-this.renderedCanvasRasterDpi)<0.001)
			return;
		this.canvasRasterRefreshQueued=true;
		Dispatcher.BeginInvoke(new Action(()=>{
			this.canvasRasterRefreshQueued=false;
			// Checks again when the callback runs, because a Render may have happened meanwhile.
			// Also skips while a drag is active.
			if(Math.Abs(this.CanvasRasterDpi-this.renderedCanvasRasterDpi)>=0.001&&!this.dragging)
				this.Render();
		}),DispatcherPriority.Background);
	}

	private void OnObjectClick(object sender,MouseButtonEventArgs e)
	{
		e.Handled=true;
		var item=(ReportObject)((FrameworkElement)sender).Tag;
		var extending=(Keyboard.Modifiers&(ModifierKeys.Control|ModifierKeys.Shift))!=0;
		// Ctrl or Shift toggles the item in or out of the selection. Removing the only item leaves
		// selected null.
		if(extending)
		{
			if(!this.selection.Remove(item))
				this.selection.Add(item);
			this.selected=this.selection.LastOrDefault();
		}
		else
		{
			// A plain click on an item already inside a multi-selection keeps the group, so the
			// whole group can be dragged together.
			if(!this.selection.Contains(item)||this.selection.Count<=1)
			{
				this.selection.Clear();
				this.selection.Add(item);
				this.selected=item;
			}
			else
				this.selected=item;
		}
		this.propertyTarget=(object?)this.selected??this.document;
		// With nothing selected there is nothing to drag, so the method renders and stops.
		if(this.selected is null)
		{
			this.Render();
			return;
		}
		this.dragStart=e.GetPosition(this.DesignCanvas);
		this.originalX=this.selected.X;
		this.originalY=this.selected.Y;
		this.dragging=true;
		// Records each selected item's start position by Id. OnCanvasMove offsets every item from
		// these origins rather than from its current position.
		this.dragOrigins.Clear();
		foreach(var selectedItem in this.selection)
			this.dragOrigins[selectedItem.Id]=(selectedItem.X,selectedItem.Y);
		this.BeginPointerGestureSnapshot();
		this.DesignCanvas.CaptureMouse();
		this.ObjectSelector.SelectedItem=string.IsNullOrWhiteSpace(this.selected.Name)
			?this.selected.Kind.ToString()
			:this.selected.Name;
		this.Render();
		// Rotation needs exactly one unlocked item and an unlocked document; the start
		// angle is measured from the item in millimetres.
		if(this.rotationTool&&this.selection.Count==1&&!this.selected.Locked
				  &&!this.document.ObjectsLocked)
		{
			this.rotating=true;
			this.rotationStartValue=this.selected.Rotation;
			this.rotationStartAngle=DesignerGeometry.AngleFromCenter(DipToMm(this.dragStart.X),
																	 DipToMm(this.dragStart.Y),this.selected);
			this.DesignCanvas.Cursor=RotationCursor;
			return;
		}
		// Reached only when rotation did not start, so a double-click in rotation mode does not
		// open the text editor.
		if(e.ClickCount>=2)
		{
			// Clears dragging before releasing capture, so OnCanvasLostMouseCapture does not treat
			// this as a cancelled gesture and restore the snapshot.
			this.dragging=false;
			this.DesignCanvas.ReleaseMouseCapture();
			this.EditSelectedText();
		}
	}

	private void OnObjectRightClick(object sender,MouseButtonEventArgs e)
	{
		e.Handled=true;
		var item=(ReportObject)((FrameworkElement)sender).Tag;
		// Right-clicking inside the selection keeps the multi-selection, so the menu commands act
		// on all of it.
		if(!this.selection.Contains(item))
		{
			this.selection.Clear();
			this.selection.Add(item);
			this.selected=item;
			this.propertyTarget=item;
			this.Render();
		}
		this.OpenDesignerContextMenu((FrameworkElement)sender);
	}

	private void OnCanvasRightClick(object sender,MouseButtonEventArgs e)
	{
		e.Handled=true;
		this.OpenDesignerContextMenu(this.DesignCanvas);
	}

	private void OpenDesignerContextMenu(FrameworkElement placementTarget)
	{
		// Builds a new menu on every open, so each enabled state reflects the current selection
		// and lock state.
		var menu=new ContextMenu{PlacementTarget=placementTarget};
		// Cut is a copy followed by a delete of the same selection.
		AddContextItem(menu,Text.ContextCut,(_,_)=>{this.CopySelection();this.DeleteSelection();},this.selection.Count>0
													  &&!this.document.ObjectsLocked);
		AddContextItem(menu,Text.ContextCopy,(_,_)=>this.CopySelection(),this.selection.Count>0);
		AddContextItem(menu,Text.ContextPaste,(_,_)=>this.PasteSelection(),this.HasPasteData()
																			 &&!this.document.ObjectsLocked);
		AddContextItem(menu,Text.ContextDelete,(_,_)=>this.DeleteSelection(),this.selection.Count>0
																				 &&!this.document.ObjectsLocked);
		menu.Items.Add(new Separator());
		AddContextItem(menu,Text.ContextBringToFront,(_,_)=>this.ExecuteArrange(ArrangeActionIds.BringToFront),
					   this.selection.Count>0);
		AddContextItem(menu,Text.ContextSendToBack,(_,_)=>this.ExecuteArrange(ArrangeActionIds.SendToBack),
					   this.selection.Count>0);
		var alignment=new MenuItem{Header=Text.ContextAlign};
		(string Header,string ActionId)[] alignments=[
			(Text.ContextTopEdges,ArrangeActionIds.AlignTop),
			(Text.ContextBottomEdges,ArrangeActionIds.AlignBottom),
			(Text.ContextLeftEdges,ArrangeActionIds.AlignLeft),
			(Text.ContextRightEdges,ArrangeActionIds.AlignRight),
			(Text.ContextVerticalCenters,ArrangeActionIds.AlignCenterVertical),
			(Text.ContextHorizontalCenters,ArrangeActionIds.AlignCenterHorizontal),
			(Text.ContextSameWidth,ArrangeActionIds.AlignSameWidth),
			(Text.ContextSameHeight,ArrangeActionIds.AlignSameHeight)
		];
		// Alignment entries need at least two selected items. The foreach variable is fresh on
		// each iteration, so each handler runs its own action id.
		foreach(var entry in alignments)
			AddContextItem(alignment,entry.Header,(_,_)=>this.ExecuteArrange(entry.ActionId),this.selection.Count>1);
		menu.Items.Add(alignment);
		var distribution=new MenuItem{Header=Text.ContextDistribute};
		// Reuses the array variable for the distribution entries.
		alignments=[
			(Text.ContextHorizontalEqually,ArrangeActionIds.DistributeHorizontally),
			(Text.ContextLeftSpacing,ArrangeActionIds.DistributeLeftSpacing),
			(Text.ContextHorizontalSpacing,ArrangeActionIds.DistributeCenterSpacing),
			(Text.ContextRightSpacing,ArrangeActionIds.DistributeRightSpacing),
			(Text.ContextVerticalSpacing,ArrangeActionIds.DistributeVerticalSpacing),
			(Text.ContextVerticalEqually,ArrangeActionIds.DistributeVertically)
		];
		foreach(var entry in alignments)
			AddContextItem(distribution,entry.Header,(_,_)=>this.ExecuteArrange(entry.ActionId),
						   this.selection.Count>1);
		menu.Items.Add(distribution);
		AddContextItem(menu,Text.ContextPageBounds,(_,_)=>this.ExecuteArrange(ArrangeActionIds.PageBounds),
					   this.selection.Count>0&&!this.document.ObjectsLocked);
		menu.IsOpen=true;
	}

	private static void AddContextItem(ItemsControl parent,string header,RoutedEventHandler handler,bool enabled)
	{
		var item=new MenuItem{Header=header,IsEnabled=enabled};
		// The automation id is built from the header text, so it follows the localized header.
		AutomationProperties.SetAutomationId(item,Text.ContextMenuAutomationIdPrefix+header);
		AutomationProperties.SetName(item,header);
		item.Click+=handler;
		parent.Items.Add(item);
	}

	private void EditSelectedText()
	{
		// Editing needs exactly one unlocked Text or ArtText item in an unlocked document.
		if(this.selected is null||this.selection.Count!=1
				  ||this.selected.Kind is not ReportObjectKind.Text and not ReportObjectKind.ArtText
				  ||this.selected.Locked||this.document.ObjectsLocked)
			return;
		var window=new TextEditorWindow(this.selected.Text,this.selected.FontFamily,this.selected.FontSizePt);
		window.Owner=this;
		// A cancelled dialog or unchanged text adds no history entry.
		if(window.ShowDialog()!=true||window.Value==this.selected.Text)
			return;
		// Captures history before the assignment, so undo brings back the old text.
		this.history.Capture(this.document);
		this.selected.Text=window.Value;
		this.dirty=true;
		this.Render();
	}

	private void OnCanvasClick(object sender,MouseButtonEventArgs e)
	{
		this.DesignCanvas.Focus();
		this.dragStart=e.GetPosition(this.DesignCanvas);
		// With the rotation tool active, a click on empty canvas is consumed and does nothing.
		if(this.rotationTool)
		{
			e.Handled=true;
			return;
		}
		if(this.activeTool is null)
		{
			this.BeginPointerGestureSnapshot();
			var extending=(Keyboard.Modifiers&(ModifierKeys.Control|ModifierKeys.Shift))!=0;
			// Without Ctrl or Shift, a click on empty canvas clears the selection. The inspector
			// then shows the document.
			if(!extending)
			{
				this.selected=null;
				this.selection.Clear();
				this.propertyTarget=this.document;
			}
			this.Render();
			this.rubberSelecting=true;
			this.dragging=true;
			// Not hit-testable, so the band never catches the mouse events of the drag that sizes
			// it.
			this.rubberBand=new Rectangle
			{
				Stroke=new SolidColorBrush(Color.FromRgb(21,112,239)),
				StrokeThickness=1,
				StrokeDashArray=new(){3,2},
				Fill=new SolidColorBrush(Color.FromArgb(25,21,112,239)),
				IsHitTestVisible=false
			};
			AutomationProperties.SetAutomationId(this.rubberBand,Text.RubberBandAutomationId);
			this.DesignCanvas.Children.Add(this.rubberBand);
			this.DesignCanvas.CaptureMouse();
			e.Handled=true;
			return;
		}
		this.BeginPointerGestureSnapshot();
		this.dragging=true;
		this.DesignCanvas.CaptureMouse();
		this.creationCurrent=this.dragStart;
		// Stores the start in screen coordinates as well, because OnCanvasMove compares movement
		// against the system drag thresholds, which are in screen units.
		this.creationScreenStart=this.DesignCanvas.PointToScreen(this.dragStart);
		this.creationPointerMoved=false;
		AutomationProperties.SetHelpText(this.DesignCanvas,$"{Text.CreationHelpTextPrefix}{this.activeTool.Value}");
		// The Line tool gets a line guide, and every other tool a rectangle. The maximum ZIndex
		// keeps the guide above all objects.
		this.creationGuide=this.activeTool==DesignerObjectTool.Line
			?new Line
			{
				Stroke=Brushes.Gray,StrokeThickness=1,StrokeDashArray=new(){2,2},IsHitTestVisible=false
			}
			:new Rectangle
			{
				Stroke=Brushes.Gray,StrokeThickness=1,StrokeDashArray=new(){2,2},Fill=Brushes.Transparent,
				IsHitTestVisible=false
			};
		AutomationProperties.SetAutomationId(this.creationGuide,Text.CreationGuideAutomationId);
		Panel.SetZIndex(this.creationGuide,int.MaxValue);
		this.DesignCanvas.Children.Add(this.creationGuide);
		e.Handled=true;
	}

	private void OnCanvasMove(object sender,MouseEventArgs e)
	{
		// Ignores moves unless a gesture is active and the left button is still down.
		if(!this.dragging||e.LeftButton!=MouseButtonState.Pressed)
			return;
		var pointer=e.GetPosition(this.DesignCanvas);
		if(this.rotating&&this.selected is not null)
		{
			var angle=DesignerGeometry.AngleFromCenter(DipToMm(pointer.X),DipToMm(pointer.Y),this.selected);
			// Holding Shift is passed to RotationFromDrag as its final argument.
			this.selected.Rotation=DesignerGeometry.RotationFromDrag(this.rotationStartValue,this.rotationStartAngle,angle,
				(Keyboard.Modifiers&ModifierKeys.Shift)!=0);
			this.pointerGestureChanged=Math.Abs(this.selected.Rotation-this.rotationStartValue)>0.001;
			// Combines the dirty state from the gesture's start with whether the angle differs
			// now. Rotating back to the start angle restores the earlier flag.
			this.dirty=this.pointerGestureDirtyStart||this.pointerGestureChanged;
			this.UpdateInteractiveObjectVisuals();
			return;
		}
		if(this.rubberSelecting&&this.rubberBand is not null)
		{
			// Min and Abs keep the size positive when dragging up or left. Dragging from (100,80)
			// to (40,50) gives left 40, top 50, width 60 and height 30.
			var left=Math.Min(this.dragStart.X,pointer.X);
			var top=Math.Min(this.dragStart.Y,pointer.Y);
			this.rubberBand.Width=Math.Abs(pointer.X-this.dragStart.X);
			this.rubberBand.Height=Math.Abs(pointer.Y-this.dragStart.Y);
			Canvas.SetLeft(this.rubberBand,left);
			Canvas.SetTop(this.rubberBand,top);
			return;
		}
		if(this.activeTool is not null&&this.creationGuide is not null)
		{
			this.creationCurrent=pointer;
			var screen=this.DesignCanvas.PointToScreen(pointer);
			// The drag counts as moved once either axis reaches the system minimum drag distance.
			this.creationPointerMoved=Math.Abs(screen.X-this.creationScreenStart.X)
									  >=SystemParameters.MinimumHorizontalDragDistance
									  ||Math.Abs(screen.Y-this.creationScreenStart.Y)
									  >=SystemParameters.MinimumVerticalDragDistance;
			var left=Math.Min(this.dragStart.X,pointer.X);
			var top=Math.Min(this.dragStart.Y,pointer.Y);
			if(this.creationGuide is Line line)
			{
				line.X1=this.dragStart.X;
				line.Y1=this.dragStart.Y;
				line.X2=pointer.X;
				line.Y2=pointer.Y;
			}
			else
			{
				this.creationGuide.Width=Math.Abs(pointer.X-this.dragStart.X);
				this.creationGuide.Height=Math.Abs(pointer.Y-this.dragStart.Y);
				Canvas.SetLeft(this.creationGuide,left);
				Canvas.SetTop(this.creationGuide,top);
			}
			return;
		}
		// Waits for real pointer movement before the first move. Once anything has changed it
		// keeps updating, so returning the pointer to its start puts the items back.
		if(this.selected is not null&&this.activeTool is null&&!this.document.ObjectsLocked
				  &&(this.pointerGestureChanged||pointer!=this.dragStart))
		{
			var deltaX=DipToMm(pointer.X-this.dragStart.X);
			var deltaY=DipToMm(pointer.Y-this.dragStart.Y);
			// With snapping on, only the clicked item's origin is snapped to the grid. The same
			// delta then goes to every item, which keeps their spacing.
			if(this.document.SnapToGrid&&this.document.GridMm>0
					  &&this.dragOrigins.TryGetValue(this.selected.Id,out var anchor))
			{
				var startX=DipToMm(this.dragStart.X);
				var startY=DipToMm(this.dragStart.Y);
				deltaX=DesignerGrid.DragDestination(anchor.X,startX,startX+deltaX,true,this.document.GridMm)-anchor.X;
				deltaY=DesignerGrid.DragDestination(anchor.Y,startY,startY+deltaY,true,this.document.GridMm)-anchor.Y;
			}
			// Locked items stay in the selection but are not moved.
			foreach(var item in this.selection.Where(static item=>!item.Locked))
			{
				var origin=this.dragOrigins[item.Id];
				item.X=origin.X+deltaX;
				item.Y=origin.Y+deltaY;
			}
			// Counts the gesture as changed if any selected item is more than 0.001 mm from its
			// origin.
			this.pointerGestureChanged=this.selection.Any(item
															  =>this.dragOrigins.TryGetValue(item.Id,out var origin)
																&&(Math.Abs(item.X-origin.X)>0.001
																   ||Math.Abs(item.Y-origin.Y)>0.001));
			this.dirty=this.pointerGestureDirtyStart||this.pointerGestureChanged;
			this.UpdateInteractiveObjectVisuals();
		}
	}

	private void UpdateInteractiveObjectVisuals()
	{
		// Moves the existing elements in place without calling Render. Only elements tagged with a
		// ReportObject are touched.
		foreach(var element in this.DesignCanvas.Children.OfType<FrameworkElement>())
		{
			if(element.Tag is not ReportObject item)
				continue;
			Canvas.SetLeft(element,MmToDip(item.X));
			Canvas.SetTop(element,MmToDip(item.Y));
			// Rotates about the element's bottom-left corner, from (0,1) in relative coordinates.
			element.RenderTransformOrigin=new(0,1);
			element.RenderTransform=new RotateTransform(item.Rotation);
		}
		this.RefreshRepeatGuides();
	}

	private bool TryCommitActiveTool(Point start,Point end)
	{
		// Converts a DIP coordinate to millimetres, and snaps it to the grid when snapping is on.
		double Fit(double dip)=>DesignerGeometry.Snap(DipToMm(dip),this.document.SnapToGrid,this.document.GridMm);
		if(this.activeTool is null||this.document.ObjectsLocked)
			return false;
		var item=DesignerObjectFactory.CreateFromDrag(this.activeTool.Value,Fit(start.X),Fit(start.Y),Fit(end.X),
													  Fit(end.Y),this.NextName,this.document);
		// Returns false without touching history when the factory rejects the item under the 0.5
		// argument.
		if(!DesignerObjectFactory.IsCreatable(item,0.5))
			return false;
		// History is captured only after validation, just before the item is added.
		this.history.Capture(this.document);
		this.document.Objects.Add(item);
		this.selection.Clear();
		this.selection.Add(item);
		this.selected=item;
		this.propertyTarget=item;
		this.dirty=true;
		return true;
	}

	private void OnAutomationCanvasInvokeRequested(object? sender,EventArgs e)
	{
		// With no tool active, the automation invoke selects every object, and the last one
		// becomes primary.
		if(this.activeTool is null)
		{
			if(this.document.Objects.Count==0)
				return;
			this.selection.Clear();
			this.selection.AddRange(this.document.Objects);
			this.selected=this.selection.Last();
			this.propertyTarget=this.selected;
			this.Render();
			return;
		}
		// Commits with identical start and end points at (120,120) DIPs. The tool is cleared
		// whether or not the factory accepts that item.
		var center=new Point(120,120);
		this.TryCommitActiveTool(center,center);
		this.activeTool=null;
		this.creationGuide=null;
		this.DesignCanvas.Cursor=ThemeArrow;
		this.Render();
	}

	private void BeginPointerGestureSnapshot()
	{
		this.pointerGestureSnapshot=this.document.Clone();
		// Keeps the selection as Ids, so CancelPointerInteraction can find the matching items in
		// the restored document.
		this.pointerGestureSelectionIds=this.selection.Select(static item=>item.Id).ToArray();
		// Keeps the dirty flag, so a cancel or an unchanged gesture can restore it.
		this.pointerGestureDirtyStart=this.dirty;
		this.pointerGestureChanged=false;
	}

	private void CommitPointerGestureHistory()
	{
		// Setting the snapshot to null makes a second call for the same gesture do nothing.
		if(this.pointerGestureSnapshot is null)
			return;
		// Pushes the document as it was before the gesture, so one undo reverts the whole drag,
		// rotation or creation.
		this.history.Capture(this.pointerGestureSnapshot);
		this.pointerGestureSnapshot=null;
		this.pointerGestureChanged=false;
		this.RefreshInspectorAfterGeometryChange();
	}

	private void RefreshInspectorAfterGeometryChange()=>this.PropertyInspector.RefreshInspector();

	private void CancelPointerInteraction(bool restoreDocument)
	{
		// Restores a resize snapshot first, then a pointer-gesture snapshot. If both exist, the
		// pointer-gesture snapshot wins because it is assigned last.
		if(restoreDocument&&this.activeResize?.DocumentSnapshot is { } resizeSnapshot)
		{
			this.document=resizeSnapshot;
			this.selection.Clear();
			this.selection.AddRange(this.document.Objects.Where(item
														 =>this.activeResize.SelectionIds.Contains(item.Id,StringComparer.Ordinal)));
			this.selected=this.selection.LastOrDefault();
			this.propertyTarget=(object?)this.selected??this.document;
			this.dirty=this.activeResize.DirtyStart;
			this.activeResize=null;
		}
		if(restoreDocument&&this.pointerGestureSnapshot is not null)
		{
			this.document=this.pointerGestureSnapshot;
			this.selection.Clear();
			this.selection.AddRange(this.document.Objects.Where(item
															 =>this.pointerGestureSelectionIds.Contains(item.Id,StringComparer.Ordinal)));
			this.selected=this.selection.LastOrDefault();
			this.propertyTarget=(object?)this.selected??this.document;
			this.dirty=this.pointerGestureDirtyStart;
		}
		// Every interaction flag and tool is reset, even when restoreDocument is false.
		this.pointerGestureSnapshot=null;
		this.creationGuide=null;
		this.rubberBand=null;
		this.activeTool=null;
		this.rotationTool=false;
		this.rotating=false;
		this.rubberSelecting=false;
		this.dragging=false;
		AutomationProperties.SetHelpText(this.DesignCanvas,string.Empty);
		this.DesignCanvas.Cursor=ThemeArrow;
		this.Render();
	}

	private void OnCanvasLostMouseCapture(object sender,MouseEventArgs e)
	{
		// Capture lost while a drag is still active counts as a cancel, and the document goes back
		// to its state at the gesture's start.
		if(this.dragging)
			this.CancelPointerInteraction(restoreDocument:true);
	}
}
