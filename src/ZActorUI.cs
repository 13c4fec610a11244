/*
 * Backs a view of a composite actor. Its commands parse skeleton hierarchies and animations from
 * the actor's files at a user-typed offset, or find those offsets by scanning the actor's code.
 * The scan follows lui and addiu constants through a table of register values. When a jal target
 * matches a listed address, the matching argument registers are recorded as hierarchy or animation
 * references. Hierarchies must be loaded before animations, because animation parsing takes its
 * joint count from the first hierarchy. Setting the selected hierarchy, animation or frame raises
 * invalidated and PropertyChanged, and draw renders the selected animation on the selected
 * hierarchy at the selected frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;

namespace ZViewer
{
    using ZViewer.ui;

    public class ZActorUI : IZDrawable, IZInvalidation, INotifyPropertyChanged
    {
        UIFactory _factory;
        ZProject _project;
        ZCompositeActor _actor;

        UICommand _scanCodeCommand;

        /// <summary>
        /// The offset typed in through hierarchyOffset; handleParseHierarchy reads it on each run,
        /// and changing it raises no notification.
        /// </summary>
        int _hierarchyOffset;
        UICommand _parseHierarchyCommand;

        int _animationOffset;
        UICommand _parseAnimationCommand;

        ZActorHierarchy _selectedHierarchy;
        ZAnimation _selectedAnimation;
        float _selectedFrame;

        public ZActorUI(UIFactory factory, ZProject project, ZCompositeActor actor)
        {
            _factory = factory;
            _project = project;
            _actor = actor;

            _scanCodeCommand = new UICommand<object>(handleScanCode);
            _parseHierarchyCommand = new UICommand<object>(handleParseHierarchy);
            _parseAnimationCommand = new UICommand<object>(handleParseAnimation);
        }

        /// <summary>
        /// Collects the raw references found during one scan. Duplicates are kept here; the scan
        /// methods later skip content that the actor's lists already contain.
        /// </summary>
        class ScanState
        {
            public List<uint> hierarchyOffsets = new List<uint>();
            public List<uint> animationOffsets = new List<uint>();
        }

        void handleScanCode(object sender)
        {
            var scanState = new ScanState();
            // A null entry means the register's value is unknown. Only constants built by lui and
            // addiu become known.
            uint?[] registers = new uint?[32];
            uint? lastCallAddress = null;
            uint? callAddress = null;

            foreach (var codeFile in actor.codeFiles)
            foreach (var instruction in codeFile.assembly.instructions)
            {
                // Register 0 is forced back to zero before each instruction, so a write to it is
                // undone and a read of it always gives 0.
                registers[0] = 0;

                switch (instruction.opcode)
                {
                case ZOpcode.addiu:
                    // If the source register is unknown (null), the lifted addition keeps the
                    // result null. Example: lui sets 0x0601 << 16 = 0x06010000, and a following
                    // addiu with 0x0010 gives 0x06010010.
                    registers[instruction.rt] = registers[instruction.rs] + instruction.immediate;
                    break;
                case ZOpcode.lui:
                    registers[instruction.rt] = instruction.immediate << 16;
                    break;
                case ZOpcode.jal:
                    // We need to delay processing because we need to
                    // make sure that the instructions before the call
                    // have set up the registers.
                    callAddress = instruction.immediateAddress;
                    break;
                default:
                    break;
                }

                // A call is handled one instruction after its jal, so the instruction right after
                // the jal has already updated the registers. Afterwards every register is reset to
                // unknown, so values from before the call are not reused after it.
                if (lastCallAddress != null)
                {
                    handleScanCall((uint)lastCallAddress, scanState, registers);
                    for (int i=0; i<registers.Length; i++)
                        registers[i] = null;
                }
                // The registers and the pending call are declared outside both loops, so they
                // carry over from one code file into the next.
                lastCallAddress = callAddress;
                callAddress = null;
            }

            // Hierarchies are loaded first so that scanAnimation can find a joint count. Each
            // reference is tried on its own; an exception is swallowed so the remaining references
            // still load.
            foreach (var hierarchyOffset in scanState.hierarchyOffsets)
            {
                try { scanHierarchy(hierarchyOffset); }
                catch (Exception) {}
            }

            foreach (var animationOffset in scanState.animationOffsets)
            {
                try { scanAnimation(animationOffset); }
                catch (Exception) {}
            }
        }

        /// <summary>
        /// Maps a called address to the argument register (4 to 7) that holds a hierarchy or
        /// animation reference. Unknown (null) registers and unlisted addresses add nothing.
        /// </summary>
        void handleScanCall(uint address, ScanState state, uint?[] registers)
        {
            switch (address)
            {
            case 0x0A457C:
            case 0x0A46F8:
                if (registers[6] != null)  state.hierarchyOffsets.Add((uint)registers[6]);
                if (registers[7] != null) state.animationOffsets.Add((uint)registers[7]);
                break;
            case 0x0A2000:
                if (registers[4] != null) state.animationOffsets.Add((uint)registers[4]);
                break;
            case 0x0A51E8:
            case 0x0A5240:
            case 0x0A529C:
            case 0x0A52F8:
            case 0x0A534C:
            case 0x0A5384:
                if (registers[5] != null) state.animationOffsets.Add((uint)registers[5]);
                break;
            }
        }

        void scanHierarchy(uint reference)
        {
            // The low 24 bits are used as a file offset, so the segment number is dropped.
            int offset = (int)(reference & 0xFFFFFF);
            // Parses the same offset in every hierarchy file. Segment 6 is mapped to the file
            // itself first, so segment-6 pointers inside the data resolve within that file.
            foreach (var actorFile in actor.hierarchyFiles)
            {
                actorFile.addSegmentMapping(6, actorFile);
                var hierarchy = _project.getContent<ZActorHierarchy>(
                    new ZCursor(_project, actorFile, 0x99, offset)
                );
                // Example: a reference of 0x06001234 in file "a" gives offset 0x1234 and the name
                // "a@0x00001234".
                hierarchy.name = string.Format("{0}@0x{1:x8}", actorFile.name, offset);
                // A hierarchy already in the list is not added a second time.
                if (!actor.hierarchies.Contains(hierarchy))
                    actor.hierarchies.Add(hierarchy);
            }
        }

        void scanAnimation(uint reference)
        {
            int offset = (int)(reference & 0xFFFFFF);

            // The joint count comes from the first hierarchy only. With no hierarchy loaded the
            // method throws, and handleScanCode swallows that exception.
            int jointCount = -1;
            foreach (var hier in actor.hierarchies)
            {
                jointCount = hier.joints.jointCount;
                break;
            }
            if (jointCount == -1)
                throw new Exception();

            foreach (var animFile in actor.animationFiles)
            {
                var anim = _project.getContent<ZAnimation, int>(
                    new ZCursor(_project, animFile, 0x99, offset), 
                    jointCount
                );
                anim.name = string.Format("{0}@0x{1:x8}", animFile.name, offset);
                if (!actor.animations.Contains(anim))
                    actor.animations.Add(anim);
            }
        }

        /// <summary>
        /// Unlike scanHierarchy, this does no duplicate check and sets no name, so running it twice
        /// adds the results twice.
        /// </summary>
        void handleParseHierarchy(object sender)
        {
            foreach (var actorFile in actor.hierarchyFiles)
            {
                actorFile.addSegmentMapping(6, actorFile);
                actor.hierarchies.Add(_project.getContent<ZActorHierarchy>(
                    new ZCursor(_project, actorFile, 0x99, _hierarchyOffset)
                ));
            }
        }

        void handleParseAnimation(object sender)
        {
            // This throws if the actor has no hierarchy yet, because the animation needs a joint
            // count.
            int jointCount = -1;
            foreach (var hier in actor.hierarchies)
            {
                jointCount = hier.joints.jointCount;
                break;
            }
            if (jointCount == -1)
                throw new Exception();

            foreach (var animFile in actor.animationFiles)
            {
                var anim = _project.getContent<ZAnimation, int>(
                    new ZCursor(_project, animFile, 0x99, _animationOffset), jointCount
                );
                actor.animations.Add(anim);
            }
        }

        public void draw(ZDrawContext context)
        {
            // Nothing is drawn until both an animation and a hierarchy are selected.
            if (selectedAnimation == null)
                return;
            if (selectedHierarchy == null)
                return;
            selectedAnimation.draw(context, selectedHierarchy, _selectedFrame);
        }

        #region IZInvalidation Members

        public void invalidate()
        {
            if (invalidated != null)
                invalidated();
        }

        public event ZInvalidatedHandler invalidated;
        #endregion

        #region INotifyPropertyChanged members

        /// <summary>
        /// Invalidation runs first, so a redraw is requested even when nothing listens to
        /// PropertyChanged.
        /// </summary>
        void propertyChanged(string name)
        {
            invalidate();
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public ZCompositeActor actor { get { return _actor; } }

        public UICommand scanCodeCommand { get { return _scanCodeCommand; } }

        /// <summary>
        /// Unlike the selection properties, the offset setters raise no change notification.
        /// </summary>
        public int hierarchyOffset { get { return _hierarchyOffset; } set { _hierarchyOffset = value; } }
        public UICommand parseHierarchyCommand { get { return _parseHierarchyCommand; } }

        public int animationOffset { get { return _animationOffset; } set { _animationOffset = value; } }
        public UICommand parseAnimationCommand { get { return _parseAnimationCommand; } }

        public ZActorHierarchy selectedHierarchy
        {
            get { return _selectedHierarchy; }
            set
            {
                _selectedHierarchy = value;
                propertyChanged("selectedHierarchy");
            }
        }

        public ZAnimation selectedAnimation
        {
            get { return _selectedAnimation; }
            set
            {
                _selectedAnimation = value;
                propertyChanged("selectedAnimation");
            }
        }

        public float selectedFrame
        {
            get { return _selectedFrame; }
            set
            {
                _selectedFrame = value;
                propertyChanged("selectedFrame");
            }
        }
    }
}
