/*
 * Writes a level as text and reads it back, choosing a reader by the version header. SaveToFile
 * writes a "v3" line, the game controller record, the entities outside the surviving list, a
 * world-region end marker, one entity per generated static mesh batch, an end-of-file marker, and
 * last the surviving entities, all in the space-headed record format. LoadFromFile opens the file,
 * reads the version from the first line and hands the reader to one of four loaders. The version 2
 * and 3 loaders create each entity as its header is read and stop when a marker's constructor has
 * raised the shared EOFReached flag, so where loading stops depends on which marker sets it in the
 * current mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AdvanceMath;

namespace TE
{
    public class LevelFile
    {
        /// <summary>
        /// Written as the "v" header by SaveToFile; LoadFromFile needs a matching case for this
        /// number.
        /// </summary>
        public const int VERSION_LATEST = 3;
        /// <summary>
        /// Entity header prefix in the old record format (versions 0 and 1).
        /// </summary>
        public const string KEYWORD_NEW_ENTITY = "n ";
        /// <summary>
        /// Property line prefix in the old format and entity header prefix in the new format
        /// (versions 2 and 3), where property lines have no prefix.
        /// </summary>
        public const string KEYWORD_NEW_PROPERTY_OR_ENTITY = " ";
        static readonly object[] nullObjectList = new object[] { };
        static readonly CultureInfo culture = CultureInfo.InvariantCulture;
        /// <summary>
        /// First characters that mark a file without a "v" header, which is then read as version 0;
        /// the carriage return covers a first line that is empty.
        /// </summary>
        static readonly char[] numberChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '-', '\r' };
        /// <summary>
        /// Used only by the version 0 reader; the other readers build their own separator arrays.
        /// </summary>
        static readonly char[] propertySplitterChar = new char[] { ' ' };
        /// <summary>
        /// Shared between the marker entity constructors, which set it, and the version 2 and 3
        /// loaders, which clear it on entry and when they stop at a marker.
        /// </summary>
        internal static bool EOFReached;

        /// <summary>
        /// A nesting counter rather than a flag: each LoadFromFile call adds one on entry and takes
        /// it off at the end.
        /// </summary>
        public static int CurrentlyLoadingLevelFromFile { get; private set; }
        /// <summary>
        /// True only while SaveToFile is inside its try block; the finally clears it even when
        /// writing fails.
        /// </summary>
        public static bool CurrentlySavingLevelToFromFile { get; private set; }
        public static int LatestLoadingLevelVersion { get; private set; }

        /// <summary>
        /// Saves without a caller-supplied stream, so any file at fullFileName is deleted and
        /// created afresh.
        /// </summary>
        public static void SaveToFile(string fullFileName, GameControllerBase controller, List<Entity> entitiesToSave)
        {
            SaveToFile(fullFileName, controller, entitiesToSave, null);
        }

        /// <summary>
        /// When a stream is passed in, the existing file is not deleted and writing starts at the
        /// stream's current position. Closing the writer at the end also closes that stream.
        /// </summary>
        public static void SaveToFile(string fullFileName, GameControllerBase controller, List<Entity> entitiesToSave, FileStream file)
        {
            // A null name returns without writing anything, even if a stream was supplied.
            if (fullFileName == null)
            {
                return;
            }

            StreamWriter writer = null;
            if (file == null)
            {
                // The file needs to be deleted before the StreamWriter gets it,
                // because otherwise the StreamWriter complains that its stream has been closed.
                if (File.Exists(fullFileName))
                {
                    File.Delete(fullFileName);
                }
            }

            try
            {
                // Set before any stream is opened and reset in finally.
                CurrentlySavingLevelToFromFile = true;
                if (file == null)
                {
                    file = new FileStream(fullFileName, FileMode.Create, FileAccess.ReadWrite);
                }
                writer = new StreamWriter(file);
                
                List<Entity> survivingEntities;
                HashSet<string> textureKeys;
                // Produces the static mesh batches for these entities, plus the surviving entity
                // list and the texture keys that are saved with the controller.
                List<IModelRenderBatch> staticMeshes = GeometryBatchGenerator.GenerateLevelStaticMesh(entitiesToSave, out survivingEntities, out textureKeys);
                // Dropping LeaveEntityAndBatch entities from the surviving list puts them in the
                // Except set below, so they are written before the world-region marker instead of
                // after the end-of-file marker.
                survivingEntities.RemoveAll(ent2 =>
                {
                    return ent2.GeometryPreBatchingType == EntityGeometryPreBatchingType.LeaveEntityAndBatch;
                });

                // Write the level version and info
                writer.WriteLine("v" + ValueTypeStringConverter.ToStringInvariant(VERSION_LATEST));

                Entity entity;

                // Save the texture keys before you save the graphics objects that use them during loading
                controller.SetTextureKeys(textureKeys);

                // Save the game-controller state (background color, gravity, etc)
                EntityStateSerializer.SerializeEntityState(controller, writer, true);

                // Go through all entities
                foreach (var nonBatchedEntity in entitiesToSave.Except(survivingEntities))
                {
                    entity = nonBatchedEntity;

                    // Don't attempt to serialize the game controller twice
                    // Note: Level version detection on startup is expecting to have the game controller in the first place it gets serialized in.
                    if (
                        !(entity is GameControllerBase) &&
                        !(entity.DontSerializeUnlessEmbeddedToOtherEntity)
                    )
                    {
                        EntityStateSerializer.SerializeEntityState(entity, writer, true);
                    }
                }

                // Insert a dummy entity between the non-batched entities and batched entities
                // so the generic engine code will activate the the batched entities in their place
                entity = new EndOfFileWorldRegionEntity();
                EntityStateSerializer.SerializeEntityState(entity, writer, true);
                entity.Remove();

                // Each batch is written as a temporary entity and then removed. Batches with a
                // shader texture become ModelRenderBatchEntity and the rest become
                // CustomEntityTextured.
                foreach (IModelRenderBatch staticMesh in staticMeshes)
                {
                    IModelRenderBatch batch = staticMesh;

                    if (batch.Settings.ShaderTexture != null)
                    {
                        entity = new ModelRenderBatchEntity(batch, false);
                    }
                    else
                    {
                        entity = new CustomEntityTextured(batch, false);
                    }
                    EntityStateSerializer.SerializeEntityState(entity, writer, true);
                    entity.Remove();
                }

                // Insert another dummy entity between the batched entities and the entities left un-batched
                // for several reasons (lowers the amount of iterations the loading method has to go through)
                entity = new EndOfFileEntity();
                EntityStateSerializer.SerializeEntityState(entity, writer, true);
                entity.Remove();

                // Surviving entities go last, with the same exclusions as the first loop.
                foreach (var survivingEntity in survivingEntities)
                {
                    entity = survivingEntity;

                    // Don't attempt to serialize the game controller twice
                    if (
                        !(entity is GameControllerBase) &&
                        !(entity.DontSerializeUnlessEmbeddedToOtherEntity)
                    )
                    {
                        EntityStateSerializer.SerializeEntityState(entity, writer, true);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Flush pushes buffered text to the stream before Close. The writer stays null if
                // creating the stream or the writer throws, and a caller's stream is then left
                // open.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
                CurrentlySavingLevelToFromFile = false;
            }
        }

        /// <summary>
        /// Loads the level into targetGameController through FileHandling. A missing file or an
        /// error inside a loader is logged, not thrown.
        /// </summary>
        public static void LoadFromFile(string fullFileName, GameControllerBase targetGameController)
        {
            // Incremented before the existence check, so the counter stays raised for the whole
            // attempt, including the missing-file path.
            CurrentlyLoadingLevelFromFile++;
            Log.Write("Loading level from: " + fullFileName, DebugLevel.Info);

            if (File.Exists(fullFileName))
            {
                // If the level can't be loaded in the specified period of time, it's probably already opened elsewhere,
                // or write access on it has been granted somewhere else
                string file = fullFileName;
                bool checkForReadable = false;
                bool checkForWriteable = false;
                int relativeAccessTimeLimitMilliseconds = -1;
                Action<FileStream> fileAction = null;

                // Passed to FileHandling.WaitForFileAccess together with the settings above; it
                // reads the level from the FileStream it is given.
                fileAction = (fileStream) =>
                {
                    using (var reader = new StreamReader(fileStream))
                    {
                        // Detect the version of this level file
                        int levelVersion = DetectLevelFormatVersion(reader);
                        // Stored before loading, even when no case below handles the number.
                        targetGameController.LevelVersion = levelVersion;

                        // Use the version-specific loading method
                        switch (levelVersion)
                        {
                            case 0: LoadFromFileV0(reader, targetGameController); break;
                            case 1: LoadFromFileV1(reader, targetGameController); break;
                            case 2: LoadFromFileV2(reader, targetGameController); break;
                            case 3: LoadFromFileV3(reader, targetGameController); break;
                            // For an unhandled version no loader runs, and only the stored
                            // LevelVersion has changed.
                            default: Log.Write("The format version of the level " + fullFileName + " could not be detected.", DebugLevel.Error); break;
                        }
                    }
                };

                FileHandling.WaitForFileAccess(file, checkForReadable, checkForWriteable, relativeAccessTimeLimitMilliseconds, fileAction);
            }
            else
            {
                // A missing file is only logged, and the controller is not touched.
                Log.Write("Level " + fullFileName + " could not be found.", DebugLevel.Error);
            }

            CurrentlyLoadingLevelFromFile--;
        }

        /// <summary>
        /// Returns 0 for a headerless file, otherwise the number after the first character of the
        /// first line: "v3" gives 3.
        /// </summary>
        static int DetectLevelFormatVersion(TextReader reader)
        {
            int levelVersion = -1;

            // Peek reads the first character without consuming it, so a version 0 file keeps its
            // first data line for the loader.
            char firstChar = (char)reader.Peek();

            // We're reading from the latest version of the map format, since it's officially released.
            // Major releases will have a "v" + the first free integer version index (e.g. "v2") at the top.
            // Previous versions of this format which were saved after it officially became official (e.g. some leftover in-dev .tlvl files) don't have this.
            // If the version marker here is a number, we're reading using version 0, if it's a v, we'll read the first bit from the string.
            if (Array.Exists(numberChars, character => firstChar.Equals(character)))
            {
                levelVersion = 0;
            }
            else
            {
                // On an empty stream Peek gives -1, which matches none of the characters, so this
                // branch runs and calling Remove on the null line throws.
                string tempString = reader.ReadLine();
                levelVersion = ValueTypeStringConverter.Int(tempString.Remove(0, 1));
            }

            return levelVersion;
        }

        /// <summary>
        /// Version 0: a fixed sequence of controller settings, one value per line in exactly this
        /// order, followed by entity records in the old "n " format. An exception at any step is
        /// logged by the catch and not rethrown, and the settings and entities already applied stay
        /// in place.
        /// </summary>
        static void LoadFromFileV0(TextReader reader, GameControllerBase targetGameController)
        {
            string textLine = null;
            int keywordEntityLength = KEYWORD_NEW_ENTITY.Length;
            int keywordEntityNormalLength = KEYWORD_NEW_PROPERTY_OR_ENTITY.Length;
            string entityCodename = null;
            Entity tempEntity = null;

            try
            {
                #region Level Points & main settings
                textLine = reader.ReadLine();
                // The casts unbox, so a null result or a value of a different type throws and ends
                // the load in the catch.
                targetGameController.MapPoly = (Polygon2D)SerializationManager.ParseToType(typeof(Polygon2D), textLine);
                textLine = reader.ReadLine();
                float sunX = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                float sunY = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                float sunZ = (float)SerializationManager.ParseToType(typeof(float), textLine);
                targetGameController.StartSunPosition = new Vector3D(sunX, sunY, sunZ);
                textLine = reader.ReadLine();
                targetGameController.StartSunRadius = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartSunColor = (ColorF)SerializationManager.ParseToType(typeof(ColorF), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxSaturation = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxRedIB = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxRedIW = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxGreenIB = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxGreenIW = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxBlueIB = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxBlueIW = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxBlurFocalPoint = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxBlurDOF = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                targetGameController.StartPostFxBloomThreshold = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                // The sky image key is stored as the raw line, with no parsing.
                targetGameController.SkyImageKey = textLine;
                textLine = reader.ReadLine();
                float gravityX = (float)SerializationManager.ParseToType(typeof(float), textLine);
                textLine = reader.ReadLine();
                float gravityY = (float)SerializationManager.ParseToType(typeof(float), textLine);
                targetGameController.StartGravity = new Vector2D(gravityX, gravityY);
                textLine = reader.ReadLine();
                targetGameController.StartVacuum = (bool)SerializationManager.ParseToType(typeof(bool), textLine);
                textLine = reader.ReadLine();
                targetGameController.FadeInTime = (float)SerializationManager.ParseToType(typeof(float), textLine);
                // A stored zero fade-in time is replaced with 1.1, and a zero fade-out time below
                // with 0.5.
                if (targetGameController.FadeInTime == 0)
                {
                    targetGameController.FadeInTime = 1.1f;
                }
                textLine = reader.ReadLine();
                targetGameController.FadeOutTime = (float)SerializationManager.ParseToType(typeof(float), textLine);
                if (targetGameController.FadeOutTime == 0)
                {
                    targetGameController.FadeOutTime = 0.5f;
                }
                #endregion

                #region Entities
                // All remaining lines are entity records: each "n " header creates a new entity,
                // and the following space-prefixed lines set its properties by codename.
                textLine = reader.ReadLine();
                while (textLine != null)
                {
                    if (textLine.StartsWith(KEYWORD_NEW_ENTITY, StringComparison.Ordinal))
                    {
                        entityCodename = textLine.Remove(0, keywordEntityLength);

                        tempEntity = SerializationManager.CreateEntity(entityCodename);
                        if (tempEntity != null)
                        {
                            tempEntity.IsPartOfLevel = true;
                        }
                    }
                    else if (textLine.StartsWith(KEYWORD_NEW_PROPERTY_OR_ENTITY, StringComparison.Ordinal))
                    {
                        textLine = textLine.Remove(0, keywordEntityNormalLength);
                        var stringArray = textLine.Split(propertySplitterChar, 2);
                        if (tempEntity != null)
                        {
                            // This overload takes the entity codename string instead of a
                            // looked-up invocation info.
                            SerializationManager.SetPropertyValue(tempEntity, entityCodename, stringArray[0], stringArray[1]);
                        }
                    }

                    textLine = reader.ReadLine();
                }
                #endregion
            }
            catch (Exception e)
            {
                Log.Write("Error loading level ", e, DebugLevel.Error);
            }
            finally
            {
                if (reader != null)
                {
                    // The reader is closed here as well as by the caller's using block.
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Version 1: the same old "n " record format as version 0, with the game controller stored
        /// as the first record instead of as fixed lines.
        /// </summary>
        static void LoadFromFileV1(TextReader reader, GameControllerBase targetGameController)
        {
            string textLine = null;
            string[] stringArray;
            EntityInvokationInfo entityInvokationInfo = null;
            Entity tempEntity = null;
            int keywordEntityLength = KEYWORD_NEW_ENTITY.Length;
            int keywordEntityNormalLength = KEYWORD_NEW_PROPERTY_OR_ENTITY.Length;

            try
            {
                // Becomes true once the controller's own header has been seen.
                bool skippedFirst = false;

                // Property lines before the second header are applied to the existing target
                // controller, not to a new entity.
                tempEntity = targetGameController;

                #region Game controller
                textLine = reader.ReadLine();
                while (textLine != null)
                {
                    if (textLine.StartsWith(KEYWORD_NEW_ENTITY, StringComparison.Ordinal))
                    {
                        string codeName = textLine.Remove(0, keywordEntityLength);
                        // Looked up for every header, including the controller's own first one, so
                        // the controller's property lines are set with its own invocation info.
                        SerializationManager.GetEntityInvokationInfo(codeName, out entityInvokationInfo);

                        // The second header creates the first level entity and ends this loop, so
                        // the next read starts on that entity's property lines.
                        if (skippedFirst)
                        {
                            tempEntity = SerializationManager.CreateEntity(codeName);
                            break;
                        }
                        else
                        {
                            skippedFirst = true;
                        }
                    }
                    else if (textLine.StartsWith(KEYWORD_NEW_PROPERTY_OR_ENTITY, StringComparison.Ordinal))
                    {
                        textLine = textLine.Remove(0, keywordEntityNormalLength);
                        stringArray = textLine.Split(new char[] { ' ' }, 2);
                        if (tempEntity != null)
                        {
                            SerializationManager.SetPropertyValue(tempEntity, entityInvokationInfo, stringArray[0], stringArray[1]);
                        }
                    }

                    textLine = reader.ReadLine();
                }
                #endregion

                #region Level entities
                // For the remaining records, each header creates and marks an entity and property
                // lines go to the current one; lines matching neither prefix are ignored.
                textLine = reader.ReadLine();
                while (textLine != null)
                {
                    if (textLine.StartsWith(KEYWORD_NEW_PROPERTY_OR_ENTITY, false, culture))
                    {
                        textLine = textLine.Remove(0, keywordEntityNormalLength);
                        stringArray = textLine.Split(new char[] { ' ' }, 2);
                        if (tempEntity != null)
                        {
                            SerializationManager.SetPropertyValue(tempEntity, entityInvokationInfo, stringArray[0], stringArray[1]);
                        }
                    }
                    else if (textLine.StartsWith(KEYWORD_NEW_ENTITY, false, culture))
                    {
                        string codeName = textLine.Remove(0, keywordEntityLength);
                        SerializationManager.GetEntityInvokationInfo(codeName, out entityInvokationInfo);

                        tempEntity = SerializationManager.CreateEntity(codeName);

                        if (tempEntity != null)
                        {
                            tempEntity.IsPartOfLevel = true;
                        }
                    }

                    textLine = reader.ReadLine();
                }
                #endregion
            }
            catch (Exception e)
            {
                Log.Write("Error loading level ", e, DebugLevel.Error);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Version 2: reads the same layout with the same steps as LoadFromFileV3.
        /// </summary>
        static void LoadFromFileV2(TextReader reader, GameControllerBase targetGameController)
        {
            EOFReached = false;
            string textLine = null;
            string[] stringArray;
            EntityInvokationInfo entityInvokationInfo = null;
            Entity tempEntity = null;
            int keywordEntityNormalLength = KEYWORD_NEW_PROPERTY_OR_ENTITY.Length;

            try
            {
                bool skippedFirst = false;

                tempEntity = targetGameController;

                #region Game controller
                textLine = reader.ReadLine();
                while (textLine != null)
                {
                    if (textLine.StartsWith(KEYWORD_NEW_PROPERTY_OR_ENTITY, StringComparison.Ordinal))
                    {
                        textLine = textLine.Remove(0, keywordEntityNormalLength);
                        bool foundInvokationInfo = SerializationManager.GetEntityInvokationInfo(textLine, out entityInvokationInfo);
                        if (skippedFirst)
                        {
                            if (foundInvokationInfo)
                            {
                                tempEntity = entityInvokationInfo.Invoke();
                                break;
                            }
                        }
                        else
                        {
                            skippedFirst = true;
                        }
                    }
                    else
                    {
                        stringArray = textLine.Split(new char[] { ' ' }, 2);
                        if (tempEntity != null)
                        {
                            SerializationManager.SetPropertyValue(tempEntity, entityInvokationInfo, stringArray[0], stringArray[1]);
                        }
                    }

                    textLine = reader.ReadLine();
                }
                #endregion

                #region Level entities
                textLine = reader.ReadLine();
                while (textLine != null)
                {
                    if (textLine.StartsWith(KEYWORD_NEW_PROPERTY_OR_ENTITY, false, culture))
                    {
                        if (tempEntity.GeometryPreBatchingType == EntityGeometryPreBatchingType.LeaveEntityAndBatch)
                        {
                            if (!Globals.inEditor || Globals.playingInEditor)
                            {
                                tempEntity.NormalmappedDrawList.Clear();
                            }
                        }

                        textLine = textLine.Remove(0, keywordEntityNormalLength);
                        SerializationManager.GetEntityInvokationInfo(textLine, out entityInvokationInfo);
                        if (entityInvokationInfo == null)
                        {
                            textLine = reader.ReadLine();
                            continue;
                        }
                        tempEntity = entityInvokationInfo.Invoke();

                        if (tempEntity == null)
                        {
                            textLine = reader.ReadLine();
                            continue;
                        }

                        tempEntity.IsPartOfLevel = true;

                        if (EOFReached)
                        {
                            EOFReached = false;
                            break;
                        }
                    }
                    else
                    {
                        stringArray = textLine.Split(new char[] { ' ' }, 2);
                        if (tempEntity != null)
                        {
                            SerializationManager.SetPropertyValue(tempEntity, entityInvokationInfo, stringArray[0], stringArray[1]);
                        }
                    }

                    textLine = reader.ReadLine();
                }
                #endregion
            }
            catch (Exception e)
            {
                Log.Write("Error loading level ", e, DebugLevel.Error);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Version 3: records in the new format, where a line starting with a space is an entity
        /// header and any other line is "codename value" for the current entity. The first record
        /// belongs to the target controller. Each later header creates an entity, until a marker
        /// whose constructor raises EOFReached ends the read.
        /// </summary>
        static void LoadFromFileV3(TextReader reader, GameControllerBase targetGameController)
        {
            // Cleared first because an earlier marker construction, including the ones SaveToFile
            // creates, may have left it set.
            EOFReached = false;
            string textLine = null;
            string[] stringArray;
            EntityInvokationInfo entityInvokationInfo = null;
            Entity tempEntity = null;
            int keywordEntityNormalLength = KEYWORD_NEW_PROPERTY_OR_ENTITY.Length;

            try
            {
                bool skippedFirst = false;

                // Property lines of the first record go to this existing controller.
                tempEntity = targetGameController;

                #region Game controller
                textLine = reader.ReadLine();
                while (textLine != null)
                {
                    if (textLine.StartsWith(KEYWORD_NEW_PROPERTY_OR_ENTITY, StringComparison.Ordinal))
                    {
                        textLine = textLine.Remove(0, keywordEntityNormalLength);
                        bool foundInvokationInfo = SerializationManager.GetEntityInvokationInfo(textLine, out entityInvokationInfo);
                        // The first header names the controller and only supplies its invocation
                        // info. The next registered header creates the first level entity and
                        // leaves this loop.
                        if (skippedFirst)
                        {
                            if (foundInvokationInfo)
                            {
                                tempEntity = entityInvokationInfo.Invoke();
                                break;
                            }
                        }
                        else
                        {
                            skippedFirst = true;
                        }
                    }
                    else
                    {
                        stringArray = textLine.Split(new char[] { ' ' }, 2);
                        if (tempEntity != null)
                        {
                            SerializationManager.SetPropertyValue(tempEntity, entityInvokationInfo, stringArray[0], stringArray[1]);
                        }
                    }

                    textLine = reader.ReadLine();
                }
                #endregion

                #region Level entities
                // Reading continues right after the header that ended the previous loop, with the
                // first entity's property lines.
                textLine = reader.ReadLine();
                while (textLine != null)
                {
                    if (textLine.StartsWith(KEYWORD_NEW_PROPERTY_OR_ENTITY, false, culture))
                    {
                        // Runs when the next header arrives, on the entity whose properties are
                        // now complete: a LeaveEntityAndBatch entity has its NormalmappedDrawList
                        // cleared unless the editor is open without playing.
                        if (tempEntity.GeometryPreBatchingType == EntityGeometryPreBatchingType.LeaveEntityAndBatch)
                        {
                            if (!Globals.inEditor || Globals.playingInEditor)
                            {
                                tempEntity.NormalmappedDrawList.Clear();
                            }
                        }

                        textLine = textLine.Remove(0, keywordEntityNormalLength);
                        // A header with no registered codename, or one whose Invoke returns null,
                        // is skipped without creating an entity.
                        SerializationManager.GetEntityInvokationInfo(textLine, out entityInvokationInfo);
                        if (entityInvokationInfo == null)
                        {
                            textLine = reader.ReadLine();
                            continue;
                        }
                        tempEntity = entityInvokationInfo.Invoke();

                        if (tempEntity == null)
                        {
                            textLine = reader.ReadLine();
                            continue;
                        }

                        tempEntity.IsPartOfLevel = true;

                        // Invoke has already run the constructor, so a marker has set EOFReached
                        // by now. The flag is cleared for the next load, and the remaining lines
                        // are left unread.
                        if (EOFReached)
                        {
                            EOFReached = false;
                            break;
                        }
                    }
                    else
                    {
                        // Any line without the leading space is "codename value", split once so
                        // the value may itself contain spaces.
                        stringArray = textLine.Split(new char[] { ' ' }, 2);
                        if (tempEntity != null)
                        {
                            SerializationManager.SetPropertyValue(tempEntity, entityInvokationInfo, stringArray[0], stringArray[1]);
                        }
                    }

                    textLine = reader.ReadLine();
                }
                #endregion
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so LoadFromFile returns normally and keeps
                // the entities created so far.
                Log.Write("Error loading level ", e, DebugLevel.Error);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
    }
}
